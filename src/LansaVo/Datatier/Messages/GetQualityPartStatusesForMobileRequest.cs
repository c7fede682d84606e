namespace LansaVo.Datatier.Messages
{
    public class GetQualityPartStatusesForMobileRequest : GetXxxsRequest {

        public GetQualityPartStatusesForMobileRequest() {

            Command = Datatier.Command.getQualityPartStatusesForMobile;
            ResponseType = typeof(GetQualityPartStatusesForMobileResponse);
        }
    }
}
