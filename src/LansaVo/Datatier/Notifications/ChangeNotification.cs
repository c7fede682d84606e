/*
 * Notification carrying a change kind, the changed fields, an optional raw JSON entity and a
 * session token, exceptSessionToken.
 */
using LansaVo.Datatier.Maindefs;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace LansaVo.Datatier.Notifications {

    public class ChangeNotification : Notification {

        public string exceptSessionToken = "";
        public string kind = "";
        public List<UpdateFieldData> fields = new();
        public JObject? entity;
    }
}
