/*
 * Sign-in request with an email and password; its timestamp is taken when the request object is
 * created.
 */
namespace LansaVo.Datatier.Messages {
    public class SignInRequest : Request {

        public string email = "";
        public string password = "";
        public long timestamp = Utils.NowMilliseconds();

        public SignInRequest() {

            Command = Datatier.Command.signIn;
            ResponseType = typeof(SignInResponse);
        }
    }
}
