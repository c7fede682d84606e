/*
 * A part status with a description; its ID defaults to the NullID sentinel.
 */
namespace LansaVo.Datatier.Maindefs {
	public class QualityPartStatus {
		public string _id = Maindefs.NullID;
		public string description = "";
	}
}
