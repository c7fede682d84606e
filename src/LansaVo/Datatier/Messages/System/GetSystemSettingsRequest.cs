/*
 * Requests the system settings; the constructor sets the command and the reply type.
 */
namespace LansaVo.Datatier.Messages {
    public class GetSystemSettingsRequest : Request {

        public GetSystemSettingsRequest() {

            Command = Datatier.Command.getSystemSettings;
            ResponseType = typeof(GetSystemSettingsResponse);
        }
    }
}
