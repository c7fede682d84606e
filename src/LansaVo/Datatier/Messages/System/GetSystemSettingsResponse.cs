/*
 * Reply holding system settings, which start as a new instance rather than null.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages {

    public class GetSystemSettingsResponse : Response {

        public SystemSettings systemSettings = new SystemSettings();
    }
}
