/*
 * A user's record for one site, with locale and timezone codes and a list of job kind IDs;
 * HasJobKind is an exact, case-sensitive match against that list.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Maindefs {
	public class SiteUser {
		public string _id = Maindefs.NullID;
		public string site_id = Maindefs.NullID;
		public string siteName = "";
		public string role_id = Maindefs.NullID;
		public string localeCode = "";
		public string timezoneCode = "";
		public List<string> qualityJobKindIDs = new();

		public bool HasJobKind(string qualityJobKind_id) {
			return qualityJobKindIDs.Contains(qualityJobKind_id);
		}
	}
}
