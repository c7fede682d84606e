/*
 * Contract for fetching the system settings response asynchronously.
 */
using System.Threading.Tasks;

using LansaVo.Datatier;
using LansaVo.Datatier.Messages;

namespace LansaVo.API; 

public interface IVersionCheck {
	Task<GetSystemSettingsResponse> GetSystemSettings();
}
