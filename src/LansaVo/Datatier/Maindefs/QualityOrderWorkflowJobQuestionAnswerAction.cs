/*
 * An action attached to an answer: its response action kind, a role and a sort position.
 */
namespace LansaVo.Datatier.Maindefs {
	public class QualityOrderWorkflowJobQuestionAnswerAction {
		public string qualityResponseActionKind_id = Maindefs.NullID;
		public string role_id = Maindefs.NullID;
		public int sortOrder;
	}
}
