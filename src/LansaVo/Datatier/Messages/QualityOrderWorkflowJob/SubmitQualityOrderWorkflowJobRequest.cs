/*
 * Submits one workflow job for an order along with approval and penalty lists, a timestamp, and
 * the workflow's last-updated timestamp.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class SubmitQualityOrderWorkflowJobRequest : Request
    {
        public string siteUser_id;
        public long timestamp;
        public string qualityOrder_id;
        public QualityOrderWorkflowJob qualityOrderWorkflowJob;
        public List<QualityOrderApproval> qualityOrderApprovals = new();
        public List<QualityOrderWorkflowJobPenalty> qualityOrderWorkflowJobPenalties = new();
        public long qualityOrderWorkflowLastUpdatedTimestamp;
        /// <summary>
        /// Keyed by entity ID with the number of file IDs to allocate for that entity's photos; the
        /// reply returns the allocated IDs per entity in allocatedFileIDsMap.
        /// </summary>
        public Dictionary<string, long> fileCountsToAllocateForPhotosMap = new();

        public SubmitQualityOrderWorkflowJobRequest()
        {
            Command = Datatier.Command.submitQualityOrderWorkflowJob;
            ResponseType = typeof(SubmitQualityOrderWorkflowJobResponse);
        }
    }
}
