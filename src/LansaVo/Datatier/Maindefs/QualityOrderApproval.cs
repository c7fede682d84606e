/*
 * One approval request on a quality order, tied to a workflow job and the questions that raised
 * it; status starts as "Pending".
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Maindefs {
	public class QualityOrderApproval {
		public string _id = Maindefs.NullID;
		public string qualityOrder_id = Maindefs.NullID;
		public string qualityOrderWorkflowJob_id = Maindefs.NullID;
		public List<string> qualityOrderWorkflowJobQuestion_ids = new();
		public string site_id = Maindefs.NullID;
		public string role_id = Maindefs.NullID;
		public string kind = "";
		public string status = "Pending";
		public string message = "";
		public long timestamp;
		/// <summary>
		/// Starts at NullTimestamp, so FormatTimestamp renders it as "" until it is set.
		/// </summary>
		public long completionTimestamp = Maindefs.NullTimestamp;
		public string completionName = "";
		public string completionNotes = "";
	}
}
