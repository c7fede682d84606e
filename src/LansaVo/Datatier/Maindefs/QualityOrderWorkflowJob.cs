/*
 * One job in an order's workflow: its questions, photos, notes and commission figures as exchanged
 * with the server, plus client-only fields tracking pending photo changes.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LansaVo.Datatier.Maindefs {
	public class QualityOrderWorkflowJob {
		public string _id = Maindefs.NullID;
		public string qualityJobKind_id = Maindefs.NullID;
		public string qualityJobName = "";
		public int sortOrder;
		public bool isComplete;
		public string notes = "";
		public List<string> photoFile_ids = new();
		/// <summary>
		/// Defaults to NullTimestamp, while the workflow's own lastUpdatedTimestamp defaults to 0.
		/// </summary>
		public long lastUpdatedTimestamp = Maindefs.NullTimestamp;
		public string lastUpdatedSiteUserName = "";

		public bool promptPaidPerformance;
		public long suggestedCommission;
		public long requestedCommission;
		public string commissionNotes = "";
		public long finalCommission;
		public long finalCommissionApproved;
		public long finalCommissionPenalty;
		public long finalCommissionTimestamp = Maindefs.NullTimestamp;
		public string finalCommissionNotes = "";
		public bool finalCommissionUpdated;

		public List<QualityOrderWorkflowJobQuestion> qualityOrderWorkflowJobQuestions = new();

		// client only: kept when the workflow is persisted, never sent
		[JsonRequestIgnore]
		public List<string> FileNamesToUpload = new();
		[JsonRequestIgnore]
		public List<string> PhotoFileIDsToRemove = new();
		[JsonRequestIgnore]
		public QualityOrderWorkflowJob Original;

		/// <summary>
		/// Counts photos still to be uploaded and kept server photos. Example: photoFile_ids [a,b]
		/// with both marked for removal and no uploads gives false; adding one file name gives
		/// true.
		/// </summary>
		[JsonIgnore]
		public bool HasPhotos => FileNamesToUpload.Count > 0 || photoFile_ids.Any(id => !PhotoFileIDsToRemove.Contains(id));

		/// <summary>
		/// Derived from the answers rather than the serialized isComplete field; it is true when
		/// there are no questions, since All over an empty list is true.
		/// </summary>
		[JsonIgnore]
		public bool IsComplete => qualityOrderWorkflowJobQuestions.All(q => q.SelectedAnswer != null);
	}
}
