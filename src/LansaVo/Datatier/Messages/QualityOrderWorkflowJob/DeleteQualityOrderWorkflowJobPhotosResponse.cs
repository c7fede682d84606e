/*
 * Reply to a photo deletion, carrying notifications; it derives from Response directly, not from
 * NotificationResponse.
 */
using LansaVo.Datatier.Notifications;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class DeleteQualityOrderWorkflowJobPhotosResponse : Response
    {
        public List<Notification> notifications = new();
    }
}
