/*
 * Reply holding one quality order workflow, null unless set.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages {
    public class GetQualityOrderWorkflowResponse : Response {

        public QualityOrderWorkflow qualityOrderWorkflow;
    }
}
