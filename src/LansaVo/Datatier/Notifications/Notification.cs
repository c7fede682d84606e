/*
 * A notification type with no members.
 */
namespace LansaVo.Datatier.Notifications {

    public class Notification {
    }
}
