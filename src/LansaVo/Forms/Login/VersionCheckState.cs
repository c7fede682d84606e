/*
 * Enumerates version-check results; None is zero and therefore the default value.
 */
namespace LansaVo.Forms.Login;

public enum VersionCheckState {
	None,
	FailedToCheck,
	NeedsUpdate,
	UpdateToDate
}
