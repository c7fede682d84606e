/*
 * Keeps a fixed table of time zones built by the static constructor, each with a UTC offset in
 * milliseconds and, for the zones with daylight saving, a shared DST rule.
 * Timezone.GetLocalizedTime adds the offset, plus the rule's adjustment when IsDst holds, and
 * GetUtcTime takes them off again. IsDst looks the zone up by code again, turns the rule's start
 * and end into instants for the timestamp's year, using either a fixed day or the nth Sunday of a
 * month, and tests against them. Unknown codes fall back to GMT with a warning, and the current
 * zone starts as ET.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LansaVo.Datatier {

    /// <summary>
    /// Functions for handling timezones.
    /// </summary>
    public static class Timezones {

        /// <summary>
        /// For use with DstDate.DstSunday
        /// </summary>
        public static class DstSunday {
            /// <summary>
            /// None means the date uses DstDate.Day. A positive n counts Sundays from the first of
            /// the month, and a negative n counts them from the month's last day. Only the
            /// magnitude is used, so -2 would mean the second-to-last Sunday.
            /// </summary>
            public const int None = 0;
            public const int First = 1;
            public const int Second = 2;
            public const int Last = -1;
        }

        public static class Months {
            public const int January = 1;
            public const int February = 2;
            public const int March = 3;
            public const int April = 4;
            public const int May = 5;
            public const int June = 6;
            public const int July = 7;
            public const int August = 8;
            public const int September = 9;
            public const int October = 10;
            public const int November = 11;
            public const int December = 12;
        }

        /// <summary>
        /// Viable timezone codes.
        /// </summary>
        public static class TimezoneCode {
            /// <summary>
            /// Not a key of _timezones, so GetTimezone("") logs a warning and returns GMT.
            /// </summary>
            public const string Unknown = "";
            public const string Akt = "AKT";
            public const string AktNo = "AKT_NO";
            public const string At = "AT";
            public const string AtNo = "AT_NO";
            public const string Ct = "CT";
            public const string CtNo = "CT_NO";
            public const string Et = "ET";
            public const string EtNo = "ET_NO";
            public const string Gmt = "GMT";
            public const string GmtNo = "GMT_NO";
            public const string Mt = "MT";
            public const string MtNo = "MT_NO";
            public const string Nt = "NT";
            public const string NtNo = "NT_NO";
            public const string Pt = "PT";
            public const string PtNo = "PT_NO";
            public const string Utc = "UTC";
        }

        /// <summary>
        /// One Dst instance is shared by every zone that uses the same rule: DST_USA serves AKT,
        /// AT, CT, ET, MT, NT and PT. A change to it affects all seven.
        /// </summary>
        public class Dst {

            public DstDate StartDstDate;
            public DstDate EndDstDate;
            /// <summary>
            /// Added to local time while DST holds; both rules here build it from
            /// Utils.TimePartsToMilliseconds(1, null, null, null).
            /// </summary>
            public long AdjustmentMilliseconds;

            public Dst() {
            }
        }

        /// <summary>
        /// Note on "Sunday".
        /// If set to 0, the date is explicitly defined by month, day, hour and minute.
        /// If set non-zero, the date is arrived at by finding the nth Sunday of the given month, and then using
        /// the given hour.  An example would be for
        /// GMT setting month to 10 for October and dstSunday to -1 for last Sunday of October.  This
        /// is the date to end the DST adjustment for GMT.
        /// </summary>
        public class DstDate {

            /// <summary>
            /// Passed straight to the DateTime constructor, so it must be 1 to 12; any other value
            /// throws ArgumentOutOfRangeException.
            /// </summary>
            public int Month;
            public int Day;
            public int Hour;
            /// <summary>
            /// For Sunday-based dates only Hour is added to the found day; Minute and Day are read
            /// only when DstSunday is None.
            /// </summary>
            public int Minute;
            public int DstSunday;

            /// <summary>
            /// Leaves DstSunday at 0, which is None, so the fixed Day is used.
            /// </summary>
            public static DstDate FromDay(int month, int day, int hour, int minute) {

                return new DstDate() {
                    Month = month,
                    Day = day,
                    Hour = hour,
                    Minute = minute
                };
            }

            /// <summary>
            /// Leaves Day at 0, which the Sunday path never reads.
            /// </summary>
            public static DstDate FromSunday(int month, int hour, int minute, int dstSunday) {

                return new DstDate() {
                    Month = month,
                    Hour = hour,
                    Minute = minute,
                    DstSunday = dstSunday
                };
            }
        }

        /// <summary>
        /// Pairs a code and display name with a fixed offset and an optional DST rule; a null Dst
        /// means no adjustment is ever applied.
        /// </summary>
        public class Timezone {

            public string Code = "";
            public string Name = "";
            public Dst Dst;
            public long UtcOffsetMilliseconds;

            public Timezone(string code, string name) {

                Code = code;
                Name = name;
            }

            /// <summary>
            /// Treats the input as UTC, because IsDst builds its bounds as UTC instants. The result
            /// is the input plus the offset, plus the adjustment inside DST. IsDst finds the rule
            /// again through Code, not through this instance's Dst, so a Timezone whose Code is not
            /// in the table is tested against the GMT rule.
            /// </summary>
            public long GetLocalizedTime(long timestamp) {

                return timestamp + UtcOffsetMilliseconds + (Dst != null && IsDst(Code, timestamp) ? Dst.AdjustmentMilliseconds : 0);
            }

            /// <summary>
            /// Takes the offset off first so IsDst receives a value close to UTC. That value is
            /// still off by the adjustment, so near a changeover the test can land on the other
            /// side of it from the true instant.
            /// </summary>
            public long GetUtcTime(long timestamp) {

                return timestamp - UtcOffsetMilliseconds - (Dst != null && IsDst(Code, timestamp - UtcOffsetMilliseconds) ? Dst.AdjustmentMilliseconds : 0);
            }
        }

        /// <summary>
        /// Set only through SetCurrentTimezoneCode, which rejects unknown codes, so after the
        /// static constructor it always names an entry of the table.
        /// </summary>
        private static string _currentTimezoneCode;
        private static Dictionary<string, Timezone> _timezones;

        /// <summary>
        /// Builds the two rules first because each zone's entry points to one of them; the current
        /// code is set last, once the table is complete.
        /// </summary>
        static Timezones() {

            _currentTimezoneCode = null;
            _timezones = new Dictionary<string, Timezone>();

            // Starts on the second Sunday of March and ends on the first Sunday of November, both
            // at hour 2 local time.
            Dst DST_USA = new Dst {
                StartDstDate = DstDate.FromSunday(Months.March, 2, 0, DstSunday.Second),
                EndDstDate = DstDate.FromSunday(Months.November, 2, 0, DstSunday.First),
                AdjustmentMilliseconds = Utils.TimePartsToMilliseconds(1, null, null, null)
            };

            // Starts on the last Sunday of March and ends on the last Sunday of October, both at
            // hour 2 local time.
            Dst DST_GMT = new Dst {
                StartDstDate = DstDate.FromSunday(Months.March, 2, 0, DstSunday.Last),
                EndDstDate = DstDate.FromSunday(Months.October, 2, 0, DstSunday.Last),
                AdjustmentMilliseconds = Utils.TimePartsToMilliseconds(1, null, null, null)
            };


            _timezones[TimezoneCode.Akt] = new Timezone(TimezoneCode.Akt, "Alaskan") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-9, null, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.AktNo] = new Timezone(TimezoneCode.AktNo, "Alaskan (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-9, null, null, null)
            };

            _timezones[TimezoneCode.At] = new Timezone(TimezoneCode.At, "Atlantic") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-4, null, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.AtNo] = new Timezone(TimezoneCode.AtNo, "Atlantic  (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-4, null, null, null)
            };

            _timezones[TimezoneCode.Ct] = new Timezone(TimezoneCode.Ct, "Central") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-6, null, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.CtNo] = new Timezone(TimezoneCode.CtNo, "Central  (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-6, null, null, null)
            };

            _timezones[TimezoneCode.Et] = new Timezone(TimezoneCode.Et, "Eastern") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-5, null, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.EtNo] = new Timezone(TimezoneCode.EtNo, "Eastern (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-5, null, null, null)
            };

            // Zero offset but with a DST rule, so GMT and UTC give different local times during
            // the DST part of the year.
            _timezones[TimezoneCode.Gmt] = new Timezone(TimezoneCode.Gmt, "Greenwich Mean Time") {
                UtcOffsetMilliseconds = 0,
                Dst = DST_GMT
            };

            _timezones[TimezoneCode.Mt] = new Timezone(TimezoneCode.Mt, "Mountain") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-7, null, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.MtNo] = new Timezone(TimezoneCode.MtNo, "Mountain (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-7, null, null, null)
            };

            // Passes -30 minutes alongside -3 hours, so both parts carry the same sign.
            _timezones[TimezoneCode.Nt] = new Timezone(TimezoneCode.Nt, "Newfoundland") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-3, -30, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.NtNo] = new Timezone(TimezoneCode.NtNo, "Newfoundland (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-3, -30, null, null)
            };

            _timezones[TimezoneCode.Pt] = new Timezone(TimezoneCode.Pt, "Pacific") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-8, null, null, null),
                Dst = DST_USA
            };

            _timezones[TimezoneCode.PtNo] = new Timezone(TimezoneCode.PtNo, "Pacific (No DST)") {
                UtcOffsetMilliseconds = Utils.TimePartsToMilliseconds(-8, null, null, null)
            };

            // No Dst, so IsDst is always false and local time equals UTC.
            _timezones[TimezoneCode.Utc] = new Timezone(TimezoneCode.Utc, "UTC") {
                UtcOffsetMilliseconds = 0
            };

            // Runs after every entry is added, so the validity check in SetCurrentTimezoneCode
            // accepts ET.
            SetCurrentTimezoneCode(TimezoneCode.Et);
        }

        /// <summary>
        /// The current code is always valid here, so the GMT fallback in GetTimezone does not
        /// trigger for it.
        /// </summary>
        public static Timezone GetCurrentTimezone() {

            return GetTimezone(_currentTimezoneCode);
        }

        /// <summary>
        /// Returns a timestamp representing the given timezone DST date for the given year.
        /// </summary>
        private static long GetTimestampFromDstDate(int year, DstDate dstDate) {

            // The result is the rule's wall-clock time counted as if it were UTC; IsDst subtracts
            // the zone offset to turn it into an instant.
            long timestamp;

            if (dstDate.DstSunday == DstSunday.None) {
                timestamp = Utils.DateTimeToTimestamp(new DateTime(year, dstDate.Month, dstDate.Day, dstDate.Hour, dstDate.Minute, 0));

            } else {

                // Only the year and month of this value matter; GetTimestampOfNthSunday converts
                // it back to a DateTime to read them.
                var monthStart = Utils.DateTimeToTimestamp(new DateTime(year, dstDate.Month, 1));
                // Adds Hour as 1000 * 60 * 60 milliseconds per hour, so a rule at hour 2 lands
                // 7,200,000 ms after midnight of the Sunday found. If no Sunday is found, the
                // sentinel from GetTimestampOfNthSunday gets the hours added as well.
                timestamp = GetTimestampOfNthSunday(monthStart, dstDate.DstSunday) + (1000 * 60 * 60 * dstDate.Hour);
            }

            return timestamp;
        }

        /// <summary>
        /// Gets the timestamp of the nth Sunday of the month of the original timestamp.
        /// If which is positive, it specifies 1st, 2nd, 3rd, etc Sunday.
        /// If which is negative, it specifies last Sunday.
        /// </summary>
        private static long GetTimestampOfNthSunday(long timestamp, int which) {

            // Round-trips through Utils only to recover the year and month; the day of the input
            // is ignored.
            DateTime date = Utils.TimestampToDateTime(timestamp);
            int year = date.Year;
            int month = date.Month;
            int days = DateTime.DaysInMonth(year, month);

            // Counts Sundays from the month's last day downward. In a 31-day month whose last day
            // is a Tuesday, the first Sunday met is day 29, which is what which = -1 returns.
            var SearchBackward = () => {
                int count = 0;
                for (var day = days; day > 0; day--) {
                    DateTime d = new DateTime(year, month, day);
                    if (d.DayOfWeek == DayOfWeek.Sunday) {
                        count++;
                    }

                    // Uses Math.Abs because which is negative on this path; -1 stops at the first
                    // Sunday found going backward.
                    if (count == Math.Abs(which)) {
                        return Utils.DateTimeToTimestamp(d);
                    }
                }
                // Returned when fewer Sundays exist than requested, for example a fifth Sunday in
                // a month with four.
                return 999999999999999;
            };

            var SearchForward = () => {
                int count = 0;
                // Walks days 1 through days inclusive. With which = 2, the loop returns on the
                // second Sunday it reaches.
                for (var day = 1; day < days + 1; day++) {
                    DateTime d = new DateTime(year, month, day);
                    if (d.DayOfWeek == DayOfWeek.Sunday) {
                        count++;
                    }

                    if (count == Math.Abs(which)) {
                        return Utils.DateTimeToTimestamp(d);
                    }

                }

                return 999999999999999;
            };

            // A which of 0 (None) never searches and returns the sentinel; GetTimestampFromDstDate
            // handles None itself before calling here.
            return which > 0 ? SearchForward() : which < 0 ? SearchBackward() : 999999999999999;
        }

        /// <summary>
        /// Falls back to GMT, whereas Locales falls back to US. The null test prevents ContainsKey
        /// from throwing ArgumentNullException.
        /// </summary>
        public static Timezone GetTimezone(string timezoneCode) {

            if(timezoneCode != null && _timezones.ContainsKey(timezoneCode)) {
                return _timezones[timezoneCode];

            } else {
                Utils.Log(Utils.LogLevel.Warning, "Invalid timezone passed to timezones.getTimezone, returning GMT timezone");
                return _timezones[TimezoneCode.Gmt];
            }
        }

        /// <summary>
        /// Builds a new list on each call, sorted by offset from most negative up to 0. List.Sort
        /// is not stable, so zones with equal offsets, such as ET and ET_NO or GMT and UTC, may
        /// come back in either order.
        /// </summary>
        public static List<Timezone> GetTimezones() {

            var result = _timezones.Values.ToList();
            result.Sort((a, b) => a.UtcOffsetMilliseconds.CompareTo(b.UtcOffsetMilliseconds));

            return result;
        }

        /// <summary>
        /// Expects a UTC timestamp and takes its year from Utils. An unknown code is tested with
        /// the GMT rule because GetTimezone falls back to it.
        /// </summary>
        public static bool IsDst(string timezoneCode, long timestamp) {

            var timezone = GetTimezone(timezoneCode);

            if (timezone.Dst == null) {
                return false;
            }

            // get the timestamps for the start and end of DST for the year of the given timestamp.
            // the DST dates are local times: standard time at the start, daylight time at the end.

            int year = Utils.TimestampToDateTime(timestamp).Year;

            // The start wall time is standard time, so only the offset is removed. With an offset
            // of -5 hours, local hour 2 becomes hour 7 UTC.
            long start = GetTimestampFromDstDate(year, timezone.Dst.StartDstDate) - timezone.UtcOffsetMilliseconds;
            // The end wall time is daylight time, so the adjustment is removed as well. With a -5
            // hour offset and a one-hour adjustment, local hour 2 becomes hour 6 UTC.
            long end = GetTimestampFromDstDate(year, timezone.Dst.EndDstDate) - timezone.UtcOffsetMilliseconds - timezone.Dst.AdjustmentMilliseconds;

            // Both bounds are inclusive. The test needs the start to fall before the end in the
            // same year, which holds for both rules here.
            return start <= timestamp && timestamp <= end;
        }

        /// <summary>
        /// Unlike Locales.SetCurrentLocaleCode, an unknown or null code is rejected: it logs a
        /// warning and the previous zone stays current.
        /// </summary>
        public static void SetCurrentTimezoneCode(string timezoneCode)  {

            if (timezoneCode != null && _timezones.ContainsKey(timezoneCode)) {
                _currentTimezoneCode = timezoneCode;

            } else {
                Utils.Log(Utils.LogLevel.Warning, "Invalid timezone passed to timezones.setCurrentTimezoneCode");
            }
        }
    }
}
