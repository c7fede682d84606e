/*
 * Forwards ISignIn.SignIn to the static Api.SignIn; it can be called only through the interface.
 */
using System.Threading.Tasks;

using LansaVo.Datatier;
using LansaVo.Datatier.Messages;
using LansaVo.API;

namespace LansaVo.API;

class SignIn : ISignIn {
	async Task<SignInResponse> ISignIn.SignIn(string email, string password) => await Api.SignIn(email, password);
}
