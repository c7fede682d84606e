using LansaVo.Dialogs;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace LansaVo.Tests;

// The app's own dialogs and components, opened the way App opens them, answered by taps and typing on the phone.
public class ComponentTests
{
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

	static async Task<PhoneRun> StartAtLoginAsync()
	{
		var run = await PhoneRun.StartAsync();
		run.Shows("< Login >");
		return run;
	}

	static T Answer<T>(StandInDevice.Phone phone, Task<T> task)
	{
		Assert.True(phone.WaitFor(() => task.IsCompleted, Wait), phone.Screen());
		return task.Result;
	}

	[Fact]
	public async Task AlertDialogAnswersByTheButtonTapped()
	{
		await using var run = await StartAtLoginAsync();
		var phone = run.Phone;

		var no = phone.Run(() => App.DisplayAlert("Discard", "Discard changes?", "Yes", "No"));
		phone.WaitFor(() => phone.Screen().Contains("Discard changes?"), Wait);
		phone.Tap("No");
		Assert.True(Answer(phone, no).IsNegative);

		var yes = phone.Run(() => App.DisplayAlert("Discard", "Discard changes?", "Yes", "No"));
		phone.WaitFor(() => phone.Screen().Contains("Discard changes?"), Wait);
		phone.Tap("Yes");
		Assert.True(Answer(phone, yes).IsPositive);
		Assert.DoesNotContain("Discard changes?", phone.Screen());
	}

	static List<ChoiceListDialogChoice> Choices() => [new("Apple"), new("Banana"), new("Cherry")];

	[Fact]
	public async Task ChoiceListDialogReturnsTheChosenFilteredAndMultiSelectedItems()
	{
		await using var run = await StartAtLoginAsync();
		var phone = run.Phone;

		var single = phone.Run(() => App.DisplayChoiceListDialog(Choices(), new ChoiceListDialogShowOptions("Fruit", "Cancel") { IsMultiSelect = false, ShowFilter = true }));
		phone.WaitFor(() => phone.Screen().Contains("Cherry"), Wait);
		phone.Type("", "an"); // the filter entry has no label
		Assert.True(phone.WaitFor(() => !phone.Screen().Contains("Cherry"), Wait), phone.Screen());
		Assert.Contains("Banana", phone.Screen());
		phone.Pick("Banana");
		Assert.Equal(["Banana"], Answer(phone, single).Where(c => c.Selected).Select(c => c.Text));

		var multi = phone.Run(() => App.DisplayChoiceListDialog(Choices(), new ChoiceListDialogShowOptions("Fruit", "Cancel", "Accept")));
		phone.WaitFor(() => phone.Screen().Contains("Cherry"), Wait);
		phone.Pick("Apple");
		phone.Pick("Cherry");
		phone.Tap("Accept");
		Assert.Equal(["Apple", "Cherry"], Answer(phone, multi).Where(c => c.Selected).Select(c => c.Text).OrderBy(t => t));
	}

	[Fact]
	public async Task EntryDialogReturnsTheTypedTextOrNullOnCancel()
	{
		await using var run = await StartAtLoginAsync();
		var phone = run.Phone;

		var typed = phone.Run(() => App.DisplayEntryDialog("Barcode"));
		phone.WaitFor(() => phone.Screen().Contains("Barcode"), Wait);
		phone.Type("Barcode", "BC42");
		phone.Tap("Accept");
		Assert.Equal("BC42", Answer(phone, typed));

		var cancelled = phone.Run(() => App.DisplayEntryDialog("Barcode"));
		phone.WaitFor(() => phone.Screen().Contains("Barcode"), Wait);
		phone.Tap("Cancel");
		Assert.Null(Answer(phone, cancelled));
	}

	[Fact]
	public async Task CheckBoxTogglesOnTap()
	{
		await using var run = await StartAtLoginAsync();
		var phone = run.Phone;

		phone.Tap("Remember Me");
		Assert.Contains("[x] Remember Me", phone.Screen());
		phone.Tap("Remember Me");
		Assert.Contains("[ ] Remember Me", phone.Screen());
	}

	[Fact]
	public async Task ThemeChangeRestylesRegisteredViews()
	{
		await using var run = await StartAtLoginAsync();
		var phone = run.Phone;
		var page = phone.Run(() => Application.Current.MainPage);
		var light = Styles.Themes.Single(t => t.Name == Styles.ThemeNames.Light);
		var dark = Styles.Themes.Single(t => t.Name == Styles.ThemeNames.Dark);
		Label Version() => page.GetVisualTreeDescendants().OfType<Label>().First(l => l.Text?.StartsWith("Version") == true);

		Assert.Equal(light.TextColor, phone.Run(() => Version().TextColor));
		try
		{
			phone.Run(() => Preferences.ThemeName = Styles.ThemeNames.Dark);
			Assert.NotEqual(light.TextColor, dark.TextColor);
			Assert.True(phone.WaitFor(() => Version().TextColor == dark.TextColor, Wait));
		}
		finally
		{
			phone.Run(() => Preferences.ThemeName = Styles.ThemeNames.Light);
		}
	}
}
