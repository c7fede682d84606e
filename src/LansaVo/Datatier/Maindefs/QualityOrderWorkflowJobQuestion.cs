/*
 * One question in a workflow job, with its answer choices and photo IDs; the client-only lists
 * track photos to upload or remove.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LansaVo.Datatier.Maindefs {
	public class QualityOrderWorkflowJobQuestion {
		public string _id = Maindefs.NullID;
		public string text = "";
		public int sortOrder;
		public string notes = "";
		public bool notifySales;
		public List<string> photoFile_ids = new();
		public List<QualityOrderWorkflowJobQuestionAnswer> qualityOrderWorkflowJobQuestionAnswers = new();

		// client only: kept when the workflow is persisted, never sent
		[JsonRequestIgnore]
		public List<string> FileNamesToUpload = new();
		[JsonRequestIgnore]
		public List<string> PhotoFileIDsToRemove = new();

		/// <summary>
		/// The first answer with isSelected wins if several are set; null when none is, which makes
		/// the job's IsComplete false.
		/// </summary>
		[JsonIgnore]
		public QualityOrderWorkflowJobQuestionAnswer SelectedAnswer => qualityOrderWorkflowJobQuestionAnswers.FirstOrDefault(a => a.isSelected);

		/// <summary>
		/// Same rule as the job's HasPhotos, applied to this question's own photos.
		/// </summary>
		[JsonIgnore]
		public bool HasPhotos => FileNamesToUpload.Count > 0 || photoFile_ids.Any(id => !PhotoFileIDsToRemove.Contains(id));
	}
}
