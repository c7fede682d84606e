/*
 * Asks to cancel the workflow job of a quality order, identified by qualityOrder_id; the
 * constructor sets the command and the reply type.
 */
namespace LansaVo.Datatier.Messages
{
    public class CancelQualityOrderWorkflowJobRequest : Request
    {
        public string qualityOrder_id = "99999999-9999-9999-9999-999999999999";

        public CancelQualityOrderWorkflowJobRequest()
        {
            Command = Datatier.Command.cancelQualityOrderWorkflowJob;
            ResponseType = typeof(CancelQualityOrderWorkflowJobResponse);
        }
    }
}
