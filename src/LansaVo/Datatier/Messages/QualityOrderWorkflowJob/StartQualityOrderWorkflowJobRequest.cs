/*
 * Starts a workflow job on an order for a site user; unlike most requests here, its IDs default to
 * null rather than NullID.
 */
namespace LansaVo.Datatier.Messages
{
    public class StartQualityOrderWorkflowJobRequest : Request
    {
        public string siteUser_id;
        public string qualityOrder_id;
        public string qualityOrderWorkflowJob_id;

        public StartQualityOrderWorkflowJobRequest()
        {
            Command = Datatier.Command.startQualityOrderWorkflowJob;
            ResponseType = typeof(StartQualityOrderWorkflowJobResponse);
        }
    }
}
