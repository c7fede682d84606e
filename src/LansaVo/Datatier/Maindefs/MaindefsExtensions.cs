/*
 * Sentinels for an absent ID and timestamp, and a test that treats null, empty or NullID as no ID.
 */
namespace LansaVo.Datatier.Maindefs {
	public static class Maindefs {
		public const string NullID = "99999999-9999-9999-9999-999999999999";
		public const long NullTimestamp = 999999999999999;

		public static bool isIDNull(this string id) {
			return string.IsNullOrEmpty(id) || id == NullID;
		}
	}
}
