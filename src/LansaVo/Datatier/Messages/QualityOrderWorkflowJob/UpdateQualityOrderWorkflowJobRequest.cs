/*
 * Update request for one workflow job; SetID places the given ID in qualityOrderWorkflowJob_id.
 */
namespace LansaVo.Datatier.Messages
{
    public class UpdateQualityOrderWorkflowJobRequest : UpdateEntityRequest
    {
        public string qualityOrderWorkflowJob_id;

        public UpdateQualityOrderWorkflowJobRequest()
        {
            Command = Datatier.Command.updateQualityOrderWorkflowJob;
            ResponseType = typeof(UpdateQualityOrderWorkflowJobResponse);
        }

        public override void SetID(string id)
        {
            qualityOrderWorkflowJob_id = id;
        }
    }
}
