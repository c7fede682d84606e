/*
 * Requests the workflow of one quality order, identified by qualityOrder_id; the constructor sets
 * command and reply type.
 */
namespace LansaVo.Datatier.Messages {
    public class GetQualityOrderWorkflowRequest : Request {

        public string qualityOrder_id;

        public GetQualityOrderWorkflowRequest() {

            Command = Datatier.Command.getQualityOrderWorkflow;
            ResponseType = typeof(GetQualityOrderWorkflowResponse);
        }
    }
}
