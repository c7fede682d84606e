/*
 * An answer choice for a question; isSelected marks the chosen one, and HasActions tells whether
 * it carries any actions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LansaVo.Datatier.Maindefs {
	public class QualityOrderWorkflowJobQuestionAnswer {
		public string _id = Maindefs.NullID;
		public string text = "";
		public int sortOrder;
		public bool isSelected;
		public List<QualityOrderWorkflowJobQuestionAnswerAction> QualityOrderWorkflowJobQuestionAnswerActions = new();

		[JsonIgnore]
		public bool HasActions => QualityOrderWorkflowJobQuestionAnswerActions.Count > 0;
	}
}
