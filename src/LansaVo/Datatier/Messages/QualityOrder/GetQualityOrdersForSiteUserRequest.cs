/*
 * Requests the quality orders of one site user, identified by siteUser_id; the constructor sets
 * the command and reply type.
 */
namespace LansaVo.Datatier.Messages {
    public class GetQualityOrdersForSiteUserRequest : Request {

        public string siteUser_id;

        public GetQualityOrdersForSiteUserRequest() {

            Command = Datatier.Command.getQualityOrdersForSiteUser;
            ResponseType = typeof(GetQualityOrdersForSiteUserResponse);
        }
    }
}
