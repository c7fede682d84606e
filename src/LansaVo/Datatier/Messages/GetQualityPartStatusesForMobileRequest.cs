/*
 * Requests the part statuses; its constructor binds the command and
 * GetQualityPartStatusesForMobileResponse as the reply type.
 */
namespace LansaVo.Datatier.Messages
{
    public class GetQualityPartStatusesForMobileRequest : GetEntitiesRequest {

        public GetQualityPartStatusesForMobileRequest() {

            Command = Datatier.Command.getQualityPartStatusesForMobile;
            ResponseType = typeof(GetQualityPartStatusesForMobileResponse);
        }
    }
}
