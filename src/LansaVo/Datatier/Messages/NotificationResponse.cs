/*
 * Base for replies that carry notifications, starting as an empty list.
 */
using LansaVo.Datatier.Notifications;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public abstract class NotificationResponse : Response
    {
        public List<Notification> notifications = new();
    }
}
