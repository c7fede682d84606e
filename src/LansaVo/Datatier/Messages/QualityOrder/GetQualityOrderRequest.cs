/*
 * Fetches one quality order. SetID writes qualityOrder_id so generic single-entity code can target
 * it, and the constructor sets the command and reply type.
 */
namespace LansaVo.Datatier.Messages {
    public class GetQualityOrderRequest : GetEntityRequest {

        public string qualityOrder_id;

        public GetQualityOrderRequest() {

            Command = Datatier.Command.getQualityOrder;
            ResponseType = typeof(GetQualityOrderResponse);
        }

        public override void SetID(string id)
        {
            qualityOrder_id = id;
        }
    }
}
