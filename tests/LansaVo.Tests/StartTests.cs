/*
 * A fresh start, before any sign-in, must reach a ready login screen with empty fields, no Try
 * Again offer and no recorded app errors.
 */
namespace LansaVo.Tests;

public class StartTests
{
	[Fact]
	public async Task StartShowsTheLoginScreenReady()
	{
		await using var run = await PhoneRun.StartAsync();
		var phone = run.Phone;
		run.Shows("< Login >");
		var screen = phone.Screen();
		Assert.Contains("[Email: ]", screen);
		Assert.Contains("[Password: ]", screen);
		Assert.Contains("[ ] Remember Me", screen);
		Assert.DoesNotContain("Try Again", screen);
		Assert.Empty(phone.Errors);
	}
}
