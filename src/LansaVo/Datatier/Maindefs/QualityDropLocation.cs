/*
 * A named drop location; its ID starts as the NullID sentinel.
 */
namespace LansaVo.Datatier.Maindefs {
	public class QualityDropLocation {
		public string _id = Maindefs.NullID;
		public string name = "";
	}
}
