namespace LansaVo.Datatier.Messages
{
    public class GetQualityAlternatePartReasonsForMobileRequest : GetXxxsRequest {

        public GetQualityAlternatePartReasonsForMobileRequest() {

            Command = Datatier.Command.getQualityAlternatePartReasonsForMobile;
            ResponseType = typeof(GetQualityAlternatePartReasonsForMobileResponse);
        }
    }
}
