/*
 * Holds version strings for the Android and iOS apps, both empty by default.
 */
namespace LansaVo.Datatier.Maindefs {
	public class SystemSettings {
		public string lansaVoAndroidVersion = "";
		public string lansaVoIOSVersion = "";
	}
}
