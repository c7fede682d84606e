/*
 * Asks for drop locations for the inherited site_ids; the constructor sets the command and the
 * reply type.
 */
namespace LansaVo.Datatier.Messages
{
    public class GetQualityDropLocationsForMobileRequest : GetEntitiesRequest {

        public GetQualityDropLocationsForMobileRequest() {

            Command = Datatier.Command.getQualityDropLocationsForMobile;
            ResponseType = typeof(GetQualityDropLocationsForMobileResponse);
        }
    }
}
