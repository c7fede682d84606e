/*
 * Forwards IVersionCheck.GetSystemSettings to the static Api.GetSystemSettings; it can be reached
 * only through the interface.
 */
using System.Threading.Tasks;

using LansaVo.Datatier;
using LansaVo.Datatier.Messages;
using LansaVo.API;

namespace LansaVo.API;

class VersionCheck : IVersionCheck {
	async Task<GetSystemSettingsResponse> IVersionCheck.GetSystemSettings() => await Api.GetSystemSettings();
}
