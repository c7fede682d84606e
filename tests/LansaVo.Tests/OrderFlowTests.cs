using System.Text;
using LansaVo.Datatier.Maindefs;
using Newtonsoft.Json.Linq;
using StandInDevice;

namespace LansaVo.Tests;

// Sign in, site, order list and the workflow's main path, through the app on the stand-in phone against QualityServer.
public class OrderFlowTests
{
	const string AnnNorth = "0b000000-0000-4000-8000-000000000011", BobNorth = "0b000000-0000-4000-8000-000000000021", BobSouth = "0b000000-0000-4000-8000-000000000022";
	const string Order1001 = "01000000-0000-4000-8000-000000001001", Order1006 = "01000000-0000-4000-8000-000000001006", Order2001 = "01000000-0000-4000-8000-000000002001";
	const string New = "e1ea1108-1f0c-4dea-abcb-7e566b4f26f1", Paused = "f1b3d0d6-caf5-4ae8-bb21-a62bca07bb56";

	// the text is shown and no loading overlay is up
	static void See(Phone phone, string text) => Assert.True(phone.WaitFor(() => phone.Screen() is var s && s.Contains(text) && !s.Contains("--- LoadingOverlay ---"), TimeSpan.FromSeconds(20)), phone.Screen());

	static void Menu(Phone phone, string choice)
	{
		phone.Tap("Menu");
		See(phone, "--- ChoiceListDialog ---");
		phone.Pick(choice);
	}

	static async Task Saved(Func<QualityOrderWorkflow, bool> holds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!holds(await App.PersistedQualityOrderWorkflow))
		{
			Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "the work in progress was not saved as expected");
			await Task.Delay(50);
		}
	}

	static List<string> Orders(Phone phone) => phone.Screen().Split('\n').Where(l => l.StartsWith("* ")).Select(l => l.Split(" | ")[0][2..]).ToList();

	static async Task<PhoneRun> Login(string user, string site = null, params string[] serverArgs)
	{
		var run = await PhoneRun.StartAsync(serverArgs);
		var phone = run.Phone;
		See(phone, "< Login >");
		phone.Type("Email", user);
		phone.Type("Password", user + "123");
		phone.Tap("Login");
		if (site != null)
		{
			See(phone, site);
			phone.Pick(site);
		}
		return run;
	}

	// another worker's phone: plain requests to the server
	static async Task<JObject> Post(PhoneRun run, JObject request)
	{
		using var http = new HttpClient();
		var answer = await http.PostAsync(run.ServerAddress + "/request", new StringContent(request.ToString(), Encoding.UTF8, "application/json"));
		var json = JObject.Parse(await answer.Content.ReadAsStringAsync());
		Assert.True((bool)json["ok"], (string)json["message"]);
		return json;
	}

	static async Task<Func<string, JObject>> SignIn(PhoneRun run, string user, string siteUserID, string orderID)
	{
		var token = (string)(await Post(run, new JObject { ["command"] = "signIn", ["email"] = user, ["password"] = user + "123", ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }))["sessionToken"];
		return command => new JObject { ["command"] = command, ["sessionToken"] = token, ["siteUser_id"] = siteUserID, ["qualityOrder_id"] = orderID };
	}

	static async Task<JObject> ServerOrder(PhoneRun run, string orderID) => (JObject)(await Post(run, (await SignIn(run, "ann", AnnNorth, orderID))("getQualityOrder")))["qualityOrder"];

	static async Task CompleteCurrentJob(PhoneRun run, string user, string siteUserID, string orderID)
	{
		var request = await SignIn(run, user, siteUserID, orderID);
		var jobID = (await Post(run, request("getQualityOrder")))["qualityOrder"]["currentQualityOrderWorkflowJob_id"];
		var start = request("startQualityOrderWorkflowJob");
		start["qualityOrderWorkflowJob_id"] = jobID;
		var submit = request("submitQualityOrderWorkflowJob");
		submit["qualityOrderWorkflowLastUpdatedTimestamp"] = (await Post(run, start))["qualityOrderWorkflow"]["lastUpdatedTimestamp"];
		submit["qualityOrderWorkflowJob"] = new JObject { ["_id"] = jobID, ["isComplete"] = true };
		await Post(run, submit);
	}

	[Fact]
	public async Task LoginWithOneSiteLoadsReferencesAndShowsItsOrders()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		See(phone, "Select Order");
		var order1002 = phone.Screen().Split('\n').Single(l => l.StartsWith("* Order #1002"));
		Assert.Contains("Status | Available", order1002);
		Assert.Contains("< Dock A >", order1002);
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task LoginWithTwoSitesShowsTheSitesAndChangeSiteComesBackToThem()
	{
		await using var run = await Login("bob", "South Yard");
		var phone = run.Phone;
		See(phone, "Select Order");
		Assert.Equal(["Part Check #2001"], Orders(phone));
		Assert.Contains("Status | Available", phone.Screen());
		Menu(phone, "Change Site");
		See(phone, "Select Site");
		Assert.Equal(["North Yard", "South Yard"], Orders(phone));
		phone.Pick("North Yard");
		See(phone, "Select Order");
		Assert.Equal(["Special Project #1006", "Order #1005"], Orders(phone));
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task FailedLoginsStayOnTheLoginScreen()
	{
		await using var run = await PhoneRun.StartAsync();
		var phone = run.Phone;
		See(phone, "< Login >");
		foreach (var (email, password, title, message) in new[]
		{
			("ann", "wrong", "Login Failed", "Incorrect email or password."),
			("", "ann123", "Login Failed", "Incorrect email or password."),
			("cal", "cal123", "Unable to Continue", "You don't have any sites with job types."),
		})
		{
			phone.Type("Email", email);
			phone.Type("Password", password);
			phone.Tap("Login");
			See(phone, "--- AlertDialog ---\n" + title + "\n" + message);
			phone.Tap("OK");
			Assert.True(phone.WaitFor(() => !phone.Screen().Contains("AlertDialog"), TimeSpan.FromSeconds(20)), phone.Screen());
			See(phone, "< Login >");
		}
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task LoginWithTheClockOffAsksAboutTheDateAndTime()
	{
		await using var run = await Login("ann", null, "--clockOffsetMinutes", "10");
		var phone = run.Phone;
		See(phone, "Login Failed\nYour device's date and time differ from the server's by more than five minutes.\n\nWould you like to open the date and time settings to adjust this?");
		phone.Tap("NO");
		See(phone, "< Login >");
		Assert.DoesNotContain("Select Order", phone.Screen());
	}

	[Fact]
	public async Task RememberMeKeepsTheEmailAfterLogoutAndRestart()
	{
		await using var run = await PhoneRun.StartAsync();
		var phone = run.Phone;
		See(phone, "< Login >");
		phone.Type("Email", "ann");
		phone.Type("Password", "ann123");
		phone.Tap("Remember Me");
		phone.Tap("Login");
		See(phone, "Select Order");
		Menu(phone, "Logout");
		See(phone, "Confirm Logout\nAre you sure you'd like to log out?");
		phone.Tap("NO");
		Assert.Contains("Select Order", phone.Screen());
		Menu(phone, "Logout");
		See(phone, "Confirm Logout");
		phone.Tap("YES");
		See(phone, "[Email: ann]\n[Password: ]\n[x] Remember Me");
		run.Restart();
		See(run.Phone, "[Email: ann]\n[Password: ]\n[x] Remember Me");
	}

	[Fact]
	public async Task OrderListIsSortedAndFilteredByNumber()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		See(phone, "Select Order");
		// by priority, then location
		Assert.Equal(["Special Project #1006", "Order #1001", "Order #1002", "Order #1003", "Order #1005"], Orders(phone));
		phone.Type("Filter Quality Orders...", "1002");
		Assert.Equal(["Order #1002"], Orders(phone));
		phone.Pull();
		phone.Type("Filter Quality Orders...", "");
		Assert.Equal(5, Orders(phone).Count);
	}

	[Fact]
	public async Task PullToRefreshThenNoOrdersTapToRefresh()
	{
		await using var run = await Login("bob", "South Yard");
		var phone = run.Phone;
		See(phone, "Part Check #2001");
		await CompleteCurrentJob(run, "bob", BobSouth, Order2001);
		phone.Pull();
		See(phone, "No Orders\nTap to refresh");
		Assert.Empty(Orders(phone));
		Assert.DoesNotContain("Filter Quality Orders", phone.Screen());
		phone.Tap("Tap to refresh");
		See(phone, "No Orders\nTap to refresh");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task OpeningPendingApprovalOrNoLongerStartableOrdersShowsANotice()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		See(phone, "Special Project #1006");
		await CompleteCurrentJob(run, "bob", BobNorth, Order1006);
		await CompleteCurrentJob(run, "bob", BobNorth, Order1006);
		foreach (var (order, notice) in new[] { ("Special Project #1006", "The requested Order is no longer startable."), ("Order #1003", "This Order is currently pending approval.") })
		{
			phone.Pick(order);
			See(phone, "Notice\n" + notice);
			phone.Tap("OK");
			See(phone, "Select Order");
		}
		Assert.DoesNotContain("Special Project #1006", Orders(phone));
	}

	[Fact]
	public async Task OpeningAnOrderShowsItsNotesThenTheWorkflowWithTheCurrentJobEditable()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		phone.Pick("Order #1002");
		See(phone, "Viewing Notes for Order #1002");
		phone.Tap("Close");
		See(phone, "Pull and Inspect Workflow");
		var screen = phone.Screen();
		Assert.Contains("Order #1002\nPull\n[2] 2015 F-150 Transmission", screen);
		Assert.Matches(@"(?s)\nPull\nUpdated by Ann Archer.*\nInspect\nIs the grade as ordered\?\nYes\nNo\n.*\nShip\n", screen);
		Assert.Contains("Does the part match the order?\n< Yes >\n< No >\n< Not sure >\n< Cancel >\n< Pause >", screen);
		Assert.Equal("d7cd26b4-eb48-4d5f-9ed5-ff1d6cc40e7f", (string)(await ServerOrder(run, "01000000-0000-4000-8000-000000001002"))["status_id"]);
	}

	[Fact]
	public async Task AnsweringFollowsCompletenessAndPauseSubmitsTheWorkInProgress()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		phone.Pick("Order #1001");
		See(phone, "Pull and Inspect Workflow");
		Assert.DoesNotContain("Viewing Notes", phone.Screen());
		phone.Tap("Yes", "Is the part free of damage?");
		See(phone, "< Cancel >\n< Pause >");
		await Saved(w => w?.qualityOrderWorkflowJobs[0].qualityOrderWorkflowJobQuestions[0].qualityOrderWorkflowJobQuestionAnswers[0].isSelected == true);
		phone.Tap("Yes", "Does the part match the order?");
		See(phone, "< Cancel >\n< Complete >");
		phone.Tap("Yes", "Does the part match the order?");
		See(phone, "< Cancel >\n< Pause >");
		phone.Tap("Pause");
		See(phone, "Select Order");
		await Saved(w => w == null);
		Assert.Equal(Paused, (string)(await ServerOrder(run, Order1001))["status_id"]);
		phone.Pick("Order #1001");
		See(phone, "Updated by Ann Archer");
	}

	[Fact]
	public async Task CompletingOpensTheNextJobOfTheUsersKindsAndAFinishedWorkflowGoesBackToTheList()
	{
		await using var run = await Login("bob", "North Yard");
		var phone = run.Phone;
		phone.Pick("Special Project #1006");
		See(phone, "Part Check Workflow");
		phone.Tap("Yes", "Is the part in stock condition?");
		See(phone, "< Complete >");
		phone.Tap("Complete");
		See(phone, "Completed by Bob Baker");
		See(phone, "Is the label correct?\n< Yes >\n< No >\n< Cancel >\n< Pause >");
		phone.Tap("Yes", "Is the label correct?");
		See(phone, "< Complete >");
		phone.Tap("Complete");
		See(phone, "Select Order");
		Assert.Equal(["Order #1005"], Orders(phone));
		Assert.Equal("da949223-9a81-44af-9c41-7aaa3740a0ca", (string)(await ServerOrder(run, Order1006))["status_id"]);
	}

	[Fact]
	public async Task CompletingAJobWhoseNextKindTheUserLacksGoesBackToTheList()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		phone.Pick("Special Project #1006");
		See(phone, "Part Check Workflow");
		phone.Tap("Yes");
		See(phone, "< Complete >");
		phone.Tap("Complete");
		See(phone, "Select Order");
		Assert.DoesNotContain("Special Project #1006", Orders(phone));
	}

	[Fact]
	public async Task CancelAsksBeforeDiscardingChangesAndReleasesTheJob()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		phone.Pick("Order #1001");
		See(phone, "< Cancel >");
		phone.Tap("Cancel");
		See(phone, "Select Order");
		phone.Pick("Order #1001");
		See(phone, "< Cancel >");
		phone.Tap("Yes", "Is the part free of damage?");
		phone.Tap("Cancel");
		See(phone, "Confirm Cancel\nAre you sure you'd like to discard 1 change?");
		phone.Tap("NO");
		Assert.Contains("Pull and Inspect Workflow", phone.Screen());
		phone.Tap("Cancel");
		See(phone, "Confirm Cancel");
		phone.Tap("YES");
		See(phone, "Select Order");
		await Saved(w => w == null);
		Assert.Equal(New, (string)(await ServerOrder(run, Order1001))["status_id"]);
	}

	[Fact]
	public async Task LogoutFromAWorkflowCancelsTheJobFirst()
	{
		await using var run = await Login("ann");
		var phone = run.Phone;
		phone.Pick("Order #1001");
		See(phone, "< Cancel >");
		phone.Tap("Yes", "Is the part free of damage?");
		Menu(phone, "Logout");
		See(phone, "Confirm Logout\nAre you sure you'd like to log out? Your 1 change will be discarded.");
		phone.Tap("YES");
		See(phone, "< Login >");
		Assert.Equal(New, (string)(await ServerOrder(run, Order1001))["status_id"]);
	}
}
