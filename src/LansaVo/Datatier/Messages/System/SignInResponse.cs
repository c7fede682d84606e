/*
 * Carries the session token, the user, site IDs, the user's per-site records and permissions, with
 * all lists starting empty.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages {
    public class SignInResponse : Response {

        public string sessionToken = "";
        public User_client user;
        public List<string> site_ids = new();
        public List<SiteUser> siteUsers = new();
        public List<SiteUserPermission> permissions = new();
    }
}
