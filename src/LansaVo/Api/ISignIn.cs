/*
 * Contract for signing in with an email and password and getting the server's response.
 */
using System.Threading.Tasks;

using LansaVo.Datatier;
using LansaVo.Datatier.Messages;

namespace LansaVo.API; 

public interface ISignIn {
	Task<SignInResponse> SignIn(string email, string password);
}
