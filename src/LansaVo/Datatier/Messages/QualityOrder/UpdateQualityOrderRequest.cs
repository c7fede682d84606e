/*
 * Update request for one quality order; SetID stores the given ID in qualityOrder_id, which starts
 * null here rather than NullID.
 */
namespace LansaVo.Datatier.Messages {
    public class UpdateQualityOrderRequest : UpdateEntityRequest {

        public string qualityOrder_id;

        public UpdateQualityOrderRequest() {

            Command = Datatier.Command.updateQualityOrder;
            ResponseType = typeof(UpdateQualityOrderResponse);
        }

        public override void SetID(string id)
        {
            qualityOrder_id = id;
        }
    }
}
