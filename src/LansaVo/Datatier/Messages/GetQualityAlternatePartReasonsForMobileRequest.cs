/*
 * Asks for alternate-part reasons for the inherited site_ids; the constructor sets the command and
 * the type the reply is read into.
 */
namespace LansaVo.Datatier.Messages
{
    public class GetQualityAlternatePartReasonsForMobileRequest : GetEntitiesRequest {

        public GetQualityAlternatePartReasonsForMobileRequest() {

            Command = Datatier.Command.getQualityAlternatePartReasonsForMobile;
            ResponseType = typeof(GetQualityAlternatePartReasonsForMobileResponse);
        }
    }
}
