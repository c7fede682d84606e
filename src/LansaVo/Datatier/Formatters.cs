using System;
using System.Globalization;

namespace LansaVo.Datatier {

    /// <summary>
    /// Money and timestamps as the screens show them, in the locale's format and the current timezone.
    /// </summary>
    public static class Formatters {

        /// <summary>
        /// A Fixed amount with the locale's currency symbol and separators, 2 decimals.
        /// </summary>
        public static string FormatMoney(string localeCode, long fixedAmount) {

            // An unknown code falls back to the US locale, with a warning logged.
            var locale = Locales.GetLocale(localeCode);
            // Only the separators come from the locale; group sizes and the rest keep
            // NumberFormatInfo defaults.
            var numberFormat = new NumberFormatInfo {
                NumberDecimalSeparator = locale.DecimalSeparator,
                NumberGroupSeparator = locale.ThousandsSeparator
            };
            var amount = Fixed.Unscale(fixedAmount);

            // The sign goes before the symbol and N2 formats the absolute value: -125000 gives
            // "-$12.50".
            return (amount < 0 ? "-" : "") + locale.CurrencySymbol + Math.Abs(amount).ToString("N2", numberFormat);
        }

        /// <summary>
        /// The locale's short date (and the time) in the current timezone; "" for the null timestamp.
        /// </summary>
        public static string FormatTimestamp(string localeCode, long timestamp, bool includeTime) {

            if (timestamp == Maindefs.Maindefs.NullTimestamp) {
                return "";
            }

            var locale = Locales.GetLocale(localeCode);
            // Converted to the current timezone before formatting.
            var localTime = Utils.TimestampToDateTime(Timezones.GetCurrentTimezone().GetLocalizedTime(timestamp));

            // Invariant culture makes "tt" AM or PM whatever the device language.
            return localTime.ToString(locale.ShortDateFormat + (includeTime ? " h:mm tt" : ""), CultureInfo.InvariantCulture);
        }
    }
}
