/*
 * Tests money formatting, Fixed scaling, timezone offsets with daylight saving, timestamp
 * formatting and parsing from date and time strings, with every expected instant written as a UTC
 * time through Utc.
 */
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Tests;

// Timezones keeps a current timezone: every test that sets it stays in this class.
public class MoneyAndTimeTests
{
	/// <summary>
	/// Builds an epoch timestamp from a UTC wall-clock time, so expected values read as UTC times.
	/// </summary>
	static long Utc(int y, int mo, int d, int h, int mi) => Utils.DateTimeToTimestamp(new DateTime(y, mo, d, h, mi, 0, DateTimeKind.Utc));

	/// <summary>
	/// Amounts are stored times 10000. 123456789 is 12345.6789, shown as 12,345.68; -25000 is
	/// -2.50; the unknown XX falls back to the US format.
	/// </summary>
	[Theory]
	[InlineData("US", 123456789, "$12,345.68")]
	[InlineData("GB", 123456789, "£12,345.68")]
	[InlineData("CA", -25000, "-$2.50")]
	[InlineData("XX", 10000, "$1.00")]
	public void MoneyIsFixedAmountInTheLocalesFormat(string localeCode, long amount, string expected)
	{
		Assert.Equal(expected, Formatters.FormatMoney(localeCode, amount));
	}

	[Fact]
	public void FixedScalesByTenThousandAndSurvivesTheEditField()
	{
		// 1234.5 × 10000 = 12345000, and 0.00025 × 10000 = 2.5, which rounds to 2.
		Assert.Equal(12345000, Fixed.Scale(1234.5));
		Assert.Equal(0.25, Fixed.Unscale(2500));
		Assert.Equal(2, Fixed.Scale(0.00025)); // half to even
		var amount = 1234567L;
		// 1234567 unscales to 123.4567; formatting that and parsing it back must return the same
		// stored amount.
		Assert.Equal(amount, Fixed.Scale(double.Parse(Fixed.Unscale(amount).ToString())));
	}

	[Fact]
	public void TimezonesApplyDaylightSaving()
	{
		var summer = Utc(2024, 7, 1, 16, 0);
		var winter = Utc(2024, 1, 15, 16, 0);

		Assert.True(Timezones.IsDst(Timezones.TimezoneCode.Et, summer));
		Assert.False(Timezones.IsDst(Timezones.TimezoneCode.Et, winter));
		// ET is four hours behind UTC in summer (16:00 becomes 12:00) and five in winter (16:00
		// becomes 11:00). PT_NO stays eight hours behind in summer, and NT is three and a half
		// hours behind in winter.
		Assert.Equal(Utc(2024, 7, 1, 12, 0), Timezones.GetTimezone("ET").GetLocalizedTime(summer));
		Assert.Equal(Utc(2024, 1, 15, 11, 0), Timezones.GetTimezone("ET").GetLocalizedTime(winter));
		Assert.Equal(Utc(2024, 7, 1, 8, 0), Timezones.GetTimezone("PT_NO").GetLocalizedTime(summer));
		Assert.Equal(Utc(2024, 1, 15, 12, 30), Timezones.GetTimezone("NT").GetLocalizedTime(winter));
		// the switch is at 2:00 local time: 22:00 on the evening before it is still standard time, 1:30 before the end still daylight time
		Assert.Equal(Utc(2024, 3, 9, 22, 0), Timezones.GetTimezone("ET").GetLocalizedTime(Utc(2024, 3, 10, 3, 0)));
		Assert.Equal(Utc(2024, 11, 3, 1, 30), Timezones.GetTimezone("ET").GetLocalizedTime(Utc(2024, 11, 3, 5, 30)));
		Assert.False(Timezones.IsDst(Timezones.TimezoneCode.Utc, summer));
		// GMT: last Sunday of March to last Sunday of October
		Assert.True(Timezones.IsDst("GMT", Utc(2024, 10, 26, 12, 0)));
		Assert.False(Timezones.IsDst("GMT", Utc(2024, 10, 28, 12, 0)));
		// An unknown code gives GMT.
		Assert.Equal(Timezones.TimezoneCode.Gmt, Timezones.GetTimezone("nowhere").Code);
	}

	[Fact]
	public void TimestampsShowInTheCurrentTimezoneAndLocale()
	{
		// CT in summer is UTC−5, so 17:05 shows as 12:05 PM; in winter it is UTC−6, giving 11:05
		// AM. The CA format omits the time when the last argument is false, and the null timestamp
		// gives an empty string.
		Timezones.SetCurrentTimezoneCode(Timezones.TimezoneCode.Ct);
		try
		{
			var ts = Utc(2024, 7, 1, 17, 5);
			Assert.Equal("7/1/2024 12:05 PM", Formatters.FormatTimestamp("US", ts, true));
			Assert.Equal("2024/7/1", Formatters.FormatTimestamp("CA", ts, false));
			Assert.Equal("1/15/2024 11:05 AM", Formatters.FormatTimestamp("US", Utc(2024, 1, 15, 17, 5), true));
			Assert.Equal("", Formatters.FormatTimestamp("US", Maindefs.NullTimestamp, true));
		}
		finally
		{
			// ET is put back even when an assert fails, because the current timezone outlives this
			// test.
			Timezones.SetCurrentTimezoneCode(Timezones.TimezoneCode.Et);
		}
	}

	[Fact]
	public void OrderDatesSortAsUtcTimestamps()
	{
		var et = Timezones.GetTimezone("ET");
		// The strings are read as ET local time. 12:05 in summer is 16:05 UTC. An empty time means
		// midnight, which is 05:00 UTC in winter. 03:30 falls after the 2:00 switch, so it is
		// already daylight time and becomes 07:30 UTC. An empty date gives the null timestamp.
		Assert.Equal(Utc(2024, 7, 1, 16, 5), Utils.GetTimestampFromDateStringAndTimeString("2024-07-01", "12:05", et));
		Assert.Equal(Utc(2024, 1, 15, 5, 0), Utils.GetTimestampFromDateStringAndTimeString("2024-01-15", "", et));
		Assert.Equal(Utc(2024, 3, 10, 7, 30), Utils.GetTimestampFromDateStringAndTimeString("2024-03-10", "03:30", et));
		Assert.Equal(Maindefs.NullTimestamp, Utils.GetTimestampFromDateStringAndTimeString("", "12:05", et));
	}

	[Fact]
	public void LocalesFallBackToUs()
	{
		Assert.Equal("£", Locales.GetLocale(Locales.LocaleCode.Gb).CurrencySymbol);
		Assert.Equal("yyyy/M/d", Locales.GetLocale("CA").ShortDateFormat);
		// A null code falls back to US.
		Assert.Equal("US", Locales.GetLocale(null).Code);
	}
}
