/*
 * A quality order's workflow, holding its jobs and approvals as nested lists that both start
 * empty, plus a last-updated timestamp.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Maindefs {
	public class QualityOrderWorkflow {
		public string _id = Maindefs.NullID;
		public string qualityOrder_id = Maindefs.NullID;
		public string qualityWorkflowName = "";
		public long lastUpdatedTimestamp;
		public bool isComplete;
		public List<QualityOrderWorkflowJob> qualityOrderWorkflowJobs = new();
		public List<QualityOrderApproval> qualityOrderApprovals = new();
	}
}
