/*
 * Carries an order and its workflow in the reply to a job start.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages
{
    public class StartQualityOrderWorkflowJobResponse : Response
    {
        public QualityOrder qualityOrder;
        public QualityOrderWorkflow qualityOrderWorkflow;
    }
}
