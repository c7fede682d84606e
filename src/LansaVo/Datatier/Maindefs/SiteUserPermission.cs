/*
 * One permission given to a site user, held as a permission ID.
 */
namespace LansaVo.Datatier.Maindefs {
	public class SiteUserPermission {
		public string permission_id = Maindefs.NullID;
	}
}
