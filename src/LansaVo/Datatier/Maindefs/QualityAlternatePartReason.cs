/*
 * A named reason for using an alternate part; its ID starts as NullID.
 */
namespace LansaVo.Datatier.Maindefs {
	public class QualityAlternatePartReason {
		public string _id = Maindefs.NullID;
		public string name = "";
	}
}
