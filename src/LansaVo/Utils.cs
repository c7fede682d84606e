using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;
using Newtonsoft.Json;

namespace LansaVo
{
	/// <summary>
	/// Non-UI helpers; the UI helpers are in another part of this class.
	/// </summary>
	public static partial class Utils
	{
		public enum LogLevel
		{
			Warning,
			Error
		}

		public static void Log(string message)
		{
			Console.WriteLine(message);
		}

		public static void Log(LogLevel level, string message)
		{
			Console.WriteLine($"{level}: {message}");
		}

		public static long NowMilliseconds()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		/// <summary>
		/// Null parts count as 0; parts may be negative (-3, -30 gives -3:30).
		/// </summary>
		public static long TimePartsToMilliseconds(int? hours, int? minutes, int? seconds, int? milliseconds)
		{
			// Long arithmetic starts at the first multiply, so large hours do not overflow int.
			// For example, 1, 30, null, null gives 90 minutes, which is 5,400,000.
			return (((hours ?? 0) * 60L + (minutes ?? 0)) * 60L + (seconds ?? 0)) * 1000L + (milliseconds ?? 0);
		}

		/// <summary>
		/// The DateTime is taken as UTC, whatever its Kind.
		/// </summary>
		public static long DateTimeToTimestamp(DateTime dateTime)
		{
			// Ignores Kind because it works on raw ticks. Integer division truncates toward zero,
			// so sub-millisecond parts of dates before 1970 round toward the epoch.
			return (dateTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
		}

		public static DateTime TimestampToDateTime(long timestamp)
		{
			// The result has Kind Utc because the epoch does.
			return DateTime.UnixEpoch.AddMilliseconds(timestamp);
		}

		/// <summary>
		/// A local date and time in the given timezone as a UTC timestamp; the null timestamp when there is no valid date.
		/// </summary>
		public static long GetTimestampFromDateStringAndTimeString(string date, string time, Timezones.Timezone timezone)
		{
			// A null or blank date gives the null timestamp. An empty time leaves the date alone,
			// which parses as midnight. The invariant culture reads "03/04/2024" as month first.
			// The parsed wall time is passed as a timestamp to the timezone's GetUtcTime.
			if (string.IsNullOrWhiteSpace(date) || !DateTime.TryParse($"{date} {time}".Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
			{
				return Maindefs.NullTimestamp;
			}
			return timezone.GetUtcTime(DateTimeToTimestamp(dateTime));
		}

		/// <summary>
		/// "1.2.3" as a comparable number (up to 4 parts of 0-9999); throws on anything else.
		/// </summary>
		public static long ParseVersion(string version)
		{
			// A null version throws NullReferenceException. An empty part, a sign or spaces make
			// uint.Parse throw, because NumberStyles.None allows digits only.
			var parts = version.Split('.');
			if (parts.Length > 4)
			{
				throw new FormatException($"Invalid version '{version}'");
			}
			long result = 0;
			for (var i = 0; i < 4; i++)
			{
				var part = i < parts.Length ? uint.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture) : 0;
				if (part > 9999)
				{
					throw new FormatException($"Invalid version '{version}'");
				}
				result = result * 10000 + part;
			}
			return result;
		}

		/// <summary>
		/// The first value that is not null or blank, else the last value.
		/// </summary>
		public static string FirstValidString(params string[] values)
		{
			// An empty array gives null. If every value is blank, the last one is returned, which
			// may itself be blank or null.
			return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? values.LastOrDefault();
		}

		/// <summary>
		/// Used as an extension on the separator, for example ", ".SafeStringJoin(a, b). Null and
		/// blank parts are dropped, so no doubled separators appear.
		/// </summary>
		public static string SafeStringJoin(this string separator, params string[] parts)
		{
			return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
		}

		public static T Clone<T>(T value)
		{
			// Deep copy by JSON round trip. Only what Newtonsoft serialises survives, and T must
			// be deserialisable by it.
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
		}

		public static bool HasAttribute(object obj, string memberName, Type attributeType)
		{
			var type = obj.GetType();
			// Only public members are found. A field is checked before a property of the same
			// name, and a name matching neither gives false.
			MemberInfo member = (MemberInfo)type.GetField(memberName) ?? type.GetProperty(memberName);
			return member != null && member.IsDefined(attributeType, true);
		}

		public static string RandomString(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			// Each character is drawn from the 62 listed. Length 0 gives an empty string, and a
			// negative length throws.
			return new string(Enumerable.Range(0, length).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
		}
	}
}
