/*
 * Carries the updated workflow job, which GetValue returns to generic callers.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages
{
    public class UpdateQualityOrderWorkflowJobResponse : UpdateEntityResponse
    {
        public QualityOrderWorkflowJob qualityOrderWorkflowJob;

        public override object GetValue() { return qualityOrderWorkflowJob; }
    }
}
