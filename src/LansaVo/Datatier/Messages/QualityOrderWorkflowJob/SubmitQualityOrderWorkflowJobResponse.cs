/*
 * Carries the updated order and workflow and the file IDs allocated for each entity.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class SubmitQualityOrderWorkflowJobResponse : Response
    {
        public QualityOrder qualityOrder;
        public QualityOrderWorkflow qualityOrderWorkflow;
        public Dictionary<string, List<string>> allocatedFileIDsMap = new();

        /// <summary>
        /// Returns null for an unknown entity ID; the stack is filled in list order, so the last ID
        /// pops first, for example [f1,f2] pops f2 then f1.
        /// </summary>
        public Stack<string> GetAllocatedFileIDsStackForEntityID(string entityID)
        {
            return allocatedFileIDsMap.TryGetValue(entityID, out var fileIDs) ? new Stack<string>(fileIDs) : null;
        }
    }
}
