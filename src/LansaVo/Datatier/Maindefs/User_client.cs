/*
 * The client-side user record; it carries only an ID, defaulting to NullID.
 */
namespace LansaVo.Datatier.Maindefs {
	public class User_client {
		public string _id = Maindefs.NullID;
	}
}
