/*
 * Holds the app preferences in one static struct and raises Changed when they change. The
 * per-field setters fire it only when the value actually differs and pass the field's name.
 * Replacing the whole struct always fires it, with no field name.
 */
namespace LansaVo
{
	public static class Preferences
	{
		public class ChangedEventArgs
		{
			public string FieldName = null;
			public PreferencesStruct PreferencesStruct;
		}
		public struct PreferencesStruct
		{
			public string ThemeName;
			public bool IsDeveloperMode;
			public bool IsScannerDisabled;
		}
		private static PreferencesStruct _cps = new() { ThemeName = Styles.ThemeNames.Light, IsDeveloperMode = false };
		public static EventHandler<ChangedEventArgs> Changed;
		public static PreferencesStruct CurrentPreferencesStruct { get => _cps; set { _cps = value; Changed?.Invoke(null, new() { PreferencesStruct = _cps }); } }

		/// <summary>
		/// Writes through the ref straight into a field of _cps, so handlers already see the new
		/// value in the struct they receive.
		/// </summary>
		private static void Update<T>(string fieldName, ref T oldValue, T newValue)
		{
			if (Equals(oldValue, newValue)) return;

			oldValue = newValue;
			Changed?.Invoke(null, new() { FieldName = fieldName, PreferencesStruct = _cps });
		}
		public static bool IsScannerDisabled
		{
			get => _cps.IsScannerDisabled;
			set => Update(nameof(IsScannerDisabled), ref _cps.IsScannerDisabled, value);
		}
		public static string ThemeName
		{
			get => _cps.ThemeName;
			set => Update(nameof(ThemeName), ref _cps.ThemeName, value);
		}
		public static bool IsDeveloperMode
		{
			get => _cps.IsDeveloperMode;
			set => Update(nameof(IsDeveloperMode), ref _cps.IsDeveloperMode, value);
		}
	}
}
