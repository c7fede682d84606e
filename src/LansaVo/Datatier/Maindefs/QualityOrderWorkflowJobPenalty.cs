namespace LansaVo.Datatier.Maindefs {
	/// <summary>
	/// No members, so it serializes as an empty object.
	/// </summary>
	public class QualityOrderWorkflowJobPenalty {
	}
}
