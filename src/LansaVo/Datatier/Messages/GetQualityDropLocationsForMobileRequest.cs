namespace LansaVo.Datatier.Messages
{
    public class GetQualityDropLocationsForMobileRequest : GetXxxsRequest {

        public GetQualityDropLocationsForMobileRequest() {

            Command = Datatier.Command.getQualityDropLocationsForMobile;
            ResponseType = typeof(GetQualityDropLocationsForMobileResponse);
        }
    }
}
