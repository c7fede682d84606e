/*
 * Holds fixed formatting settings for three countries (CA, GB, US) and a map from country id to
 * locale code, all built once when the class is first used. Every lookup by code falls back to the
 * US entry, with a logged warning, when the code is null or not in the table. A process-wide
 * current code starts as US; GetCurrentLocale and GetCurrentAddressLabels resolve through it.
 * SetCurrentLocaleCode stores whatever it is given, so a bad code only shows up later as the US
 * fallback in those getters. GetLocales and the label getters hand out the stored objects
 * themselves, so changes made through them are seen by every caller.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier {
    /// <summary>
    /// Functions for handling localization.
    /// </summary>
    public static class Locales {

        /// <summary>
        /// Viable locale codes
        /// </summary>
        public static class LocaleCode {
            /// <summary>
            /// Each constant is both a key of _locales and a value in LocaleId, which repeats the
            /// same literals, so the two must be kept the same.
            /// </summary>
            public const string Ca = "CA";
            public const string Gb = "GB";
            public const string Us = "US";
        }

        /// <summary>
        /// Pairs a field key with the text shown for it. Each locale has its own list, and the
        /// lists differ in length and content: CA has five entries, US six and GB seven.
        /// </summary>
        public class AddressLabel {

            public string FieldName = "";
            public string Label = "";

            public AddressLabel(string fieldName, string label) {

                FieldName = fieldName;
                Label = label;
            }
        }

        public class Locale {

            /// <summary>
            /// Set only by the constructor, and equal to the key under which the static constructor
            /// stores the instance.
            /// </summary>
            public string Code;

            public List<string> AcceptedDateFormats = new();
			public List<AddressLabel> AddressLabels = new();
			public string CurrencySymbol = "";
            public string CurrencyAbbreviation = "";
            public string DecimalSeparator = "";
            public string LongDateFormat = "";
            public string ShortDateFormat = "";
            public string ThousandsSeparator = "";
            public string WeightLongDescription = "";
            public string WeightShortDescription = "";
            /// <summary>
            /// The US entry uses 1 for weight, volume and distance, with pound, gallon and mile as
            /// its units. The metric locales use 2.20462, 0.264172 and 0.621371, the well-known
            /// pound-per-kilogram, gallon-per-liter and mile-per-kilometer ratios. Whether a caller
            /// multiplies or divides by them is not decided here.
            /// </summary>
            public double WeightModifier;
            public string PhoneCountryPrefix = "";
            public string VolumeLongDescription = "";
            public string VolumeShortDescription = "";
            public double VolumeModifier;
            public string DistanceLongDescription = "";
            public string DistanceShortDescription = "";
            public double DistanceModifier;

            public Locale(string code) {

                Code = code;
            }
        }

        /// <summary>
        /// Mapping of stores.country_id to locale code.
        /// </summary>
        public static Dictionary<string, string> LocaleId = new Dictionary<string, string> {
			{ "4b96c4e1-fc88-444c-afe7-ad3b629bb842", "CA" },
			{ "b4147d3d-43aa-4f72-8241-3a79cd9951e4", "GB" },
			{ "f3854c2e-610d-4f74-8fd6-c17f31d40d35", "US" }
		};

        /// <summary>
        /// Can hold an unknown code or null, because SetCurrentLocaleCode assigns even the values
        /// it warns about; the current-locale getters then fall back to US.
        /// </summary>
        private static string _currentLocaleCode;

        /// <summary>
        /// Filled only by the static constructor. Readonly fixes the reference, not the contents,
        /// and GetLocales exposes the contents.
        /// </summary>
        private static readonly Dictionary<string, Locale> _locales;

        /// <summary>
        /// Runs before any member of Locales is first used, so the table and the current code exist
        /// before any getter runs. Every fallback indexes the US entry directly, so removing that
        /// entry would make each fallback throw KeyNotFoundException.
        /// </summary>
        static Locales() {

            _locales = new Dictionary<string, Locale>();

            //
            // Canada
            //

            _locales[LocaleCode.Ca] = new Locale(LocaleCode.Ca) {

				AcceptedDateFormats = new List<string>() { "m/d", "m/d/y", "m/d/yyyy", "yyyy/m/d" },
                CurrencySymbol = "$",
                CurrencyAbbreviation = "CAD",
                DecimalSeparator = ".",
                LongDateFormat = "MMMM d, yyyy",
                ShortDateFormat = "yyyy/M/d",
                ThousandsSeparator = ",",
                WeightLongDescription = "Kilogram",
                WeightShortDescription = "kg",
                WeightModifier = 2.20462,
                VolumeLongDescription = "Liter",
                VolumeShortDescription = "l",
                VolumeModifier = 0.264172,
                DistanceLongDescription = "Kilometer",
                DistanceShortDescription = "km",
                DistanceModifier = 0.621371,
                PhoneCountryPrefix = "1",

				AddressLabels = new List<AddressLabel>() {

					new("streetNumber", "Number"),
					new("route", "Street"),
                    new("adminLevel2", "City"),
					new("adminLevel1", "Province"),
					new("postalCode", "Postal Code"),
				}
			};

			//
            // United Kingdom
            //

            _locales[LocaleCode.Gb] = new Locale(LocaleCode.Gb) {

				AcceptedDateFormats = new List<string>() { "yyyy/m/d", "d/m/yyyy", "d/m" },
                CurrencySymbol = "£",
                CurrencyAbbreviation = "GBP",
                DecimalSeparator = ".",
                LongDateFormat = "MMMM d, yyyy",
                ShortDateFormat = "yyyy/M/d",
                ThousandsSeparator = ",",
                WeightLongDescription = "Kilogram",
                WeightShortDescription = "kg",
                WeightModifier = 2.20462,
                VolumeLongDescription = "Liter",
                VolumeShortDescription = "l",
                VolumeModifier = 0.264172,
                DistanceLongDescription = "Kilometer",
                DistanceShortDescription = "km",
                DistanceModifier = 0.621371,
				PhoneCountryPrefix = "44",

				AddressLabels = new List<AddressLabel>() {

					new("streetNumber", "Number"),
					new("route", "Street"),
					new("locality", "Locality"),
					new("postalTown", "Town"),
					new("adminLevel2", "County"),
					new("postalCode", "Postal Code"),
					new("adminLevel1", "Country"),
				}
			};

            //
            // United States
            //

			_locales[LocaleCode.Us] = new Locale(LocaleCode.Us) {

				AcceptedDateFormats = new List<string>() { "m/d", "m/d/y", "m/d/yyyy", "yyyy/m/d" },
                CurrencySymbol = "$",
                CurrencyAbbreviation = "USD",
                DecimalSeparator = ".",
                LongDateFormat = "MMMM d, yyyy",
                ShortDateFormat = "M/d/yyyy",
                ThousandsSeparator = ",",
                WeightLongDescription = "Pound",
                WeightShortDescription = "lb",
                WeightModifier = 1,
                VolumeLongDescription = "Gallon",
                VolumeShortDescription = "gal",
                VolumeModifier = 1,
                DistanceLongDescription = "Mile",
                DistanceShortDescription = "mi",
                DistanceModifier = 1,
                PhoneCountryPrefix = "1",

				AddressLabels = new List<AddressLabel>() {

					new("streetNumber", "Number"),
					new("route", "Street"),
					new("locality", "City"),
					new("adminLevel2", "County"),
					new("adminLevel1", "State"),
					new("postalCode", "ZIP Code"),
				}
			};

			// Done last, so the US entry already exists and no warning is logged.
			SetCurrentLocaleCode(LocaleCode.Us);
        }

        /// <summary>
        /// Checks for null before ContainsKey because ContainsKey throws ArgumentNullException on a
        /// null key. The list returned is the one stored in the Locale, so adding to it changes it
        /// for everyone. For example, "FR" or "us" (keys compare case-sensitively) logs a warning
        /// and returns the six US labels.
        /// </summary>
        public static List<AddressLabel> GetAddressLabels(string localeCode) {

            if(localeCode != null && _locales.ContainsKey(localeCode)) {
                return _locales[localeCode].AddressLabels;

            } else {
                Utils.Log(Utils.LogLevel.Warning, "Invalid locale passed to locales.getAddressLabels, returning US addressLabels");
                return _locales[LocaleCode.Us].AddressLabels;
            }
        }

        /// <summary>
        /// Uses the current code, so an invalid code stored by SetCurrentLocaleCode yields the US
        /// labels plus a warning on each call.
        /// </summary>
        public static List<AddressLabel> GetCurrentAddressLabels() {

            return GetAddressLabels(_currentLocaleCode);
        }

        /// <summary>
        /// Resolves through GetLocale, which gives the same US fallback and warning as the label
        /// lookup.
        /// </summary>
        public static Locale GetCurrentLocale() {

            return GetLocale(_currentLocaleCode);
        }

        /// <summary>
        /// Returns the raw stored code, which may be one that GetLocale would reject.
        /// </summary>
        public static string GetCurrentLocaleCode() {

            return _currentLocaleCode;
        }

        /// <summary>
        /// Keys compare case-sensitively, so "gb" is not found and the US Locale is returned. The
        /// instance returned is the shared one from the table.
        /// </summary>
        public static Locale GetLocale(string localeCode) {

            if(localeCode != null && _locales.ContainsKey(localeCode)) {
                return _locales[localeCode];

            } else {

                Utils.Log(Utils.LogLevel.Warning, "Invalid locale passed to Locales.GetLocale, returning US locale");
                return _locales[LocaleCode.Us];
            }
        }

        /// <summary>
        /// Returns the table itself, not a copy, so adding or replacing entries here changes what
        /// every later lookup sees.
        /// </summary>
        public static Dictionary<string, Locale> GetLocales() {

            return _locales;
        }

        /// <summary>
        /// Returns the locale code for the given country id.
        /// </summary>
        public static string GetLocaleCodeFromCountryId(string countryId) {

            // Unlike the other lookups, this one falls back to "US" without logging. The null test
            // runs first and short-circuits, so ContainsKey never gets a null key.
            return countryId == null || !LocaleId.ContainsKey(countryId) ? LocaleCode.Us : LocaleId[countryId];
        }

        public static void SetCurrentLocaleCode(string localeCode) {

            // This only logs. The assignment below still runs, so an unknown or null code becomes
            // current.
            if (localeCode == null || !_locales.ContainsKey(localeCode)) {
                Utils.Log(Utils.LogLevel.Warning, "Invalid locale passed to Locales.SetCurrentLocaleCode");
            }

            _currentLocaleCode = localeCode;
        }
    }
}
