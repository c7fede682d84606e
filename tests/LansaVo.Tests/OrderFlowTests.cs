/*
 * Drives the phone UI from login to finished jobs while reading the server's state and replies
 * directly. Several tests act as a second worker, sending plain JSON requests through
 * PhoneRun.Post to change orders behind the phone's back, and then check how the phone reacts.
 * Saved polls what the app persisted as work in progress, and status checks read an order's
 * status_id from the server.
 */
using LansaVo.Datatier.Maindefs;
using Newtonsoft.Json.Linq;
using StandInDevice;

namespace LansaVo.Tests;

// Sign in, site, order list and the workflow's main path, through the app on the stand-in phone against QualityServer.
public class OrderFlowTests
{
	/// <summary>
	/// Fixed IDs of the seeded data; New and Paused are the status_id values the asserts expect
	/// after a cancel and after a pause.
	/// </summary>
	const string BobNorth = "0b000000-0000-4000-8000-000000000021", BobSouth = "0b000000-0000-4000-8000-000000000022";
	const string Order1001 = "01000000-0000-4000-8000-000000001001", Order1006 = "01000000-0000-4000-8000-000000001006", Order2001 = "01000000-0000-4000-8000-000000002001";
	const string New = "e1ea1108-1f0c-4dea-abcb-7e566b4f26f1", Paused = "f1b3d0d6-caf5-4ae8-bb21-a62bca07bb56";

	/// <summary>
	/// Polls App.PersistedQualityOrderWorkflow every 50 ms until holds accepts it, and fails after
	/// 20 seconds; null means nothing is stored.
	/// </summary>
	static async Task Saved(Func<QualityOrderWorkflow, bool> holds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!holds(await App.PersistedQualityOrderWorkflow))
		{
			Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "the work in progress was not saved as expected");
			await Task.Delay(50);
		}
	}

	/// <summary>
	/// Reads list rows from the screen: a line such as "* Order #1002 | Status | Available" gives
	/// "Order #1002". Site rows have the same shape, so this reads them too.
	/// </summary>
	static List<string> Orders(Phone phone) => phone.Screen().Split('\n').Where(l => l.StartsWith("* ")).Select(l => l.Split(" | ")[0][2..]).ToList();

	// another worker's phone: plain requests to the server
	static async Task<JObject> Post(PhoneRun run, JObject request)
	{
		var json = await run.Post(request);
		// A reply without ok fails the test with the server's message.
		Assert.True((bool)json["ok"], (string)json["message"]);
		return json;
	}

	/// <summary>
	/// Signs in as user, finds the order's current job, starts it and submits it as complete. The
	/// submit passes the lastUpdatedTimestamp returned by the start, so it matches the server's
	/// current workflow.
	/// </summary>
	static async Task CompleteCurrentJob(PhoneRun run, string user, string siteUserID, string orderID)
	{
		var token = (string)(await run.SignIn(user))["sessionToken"];
		JObject request(string command) => new JObject { ["command"] = command, ["sessionToken"] = token, ["siteUser_id"] = siteUserID, ["qualityOrder_id"] = orderID };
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
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		run.See("Select Order");
		var order1002 = phone.Screen().Split('\n').Single(l => l.StartsWith("* Order #1002"));
		Assert.Contains("Status | Available", order1002);
		Assert.Contains("| Drop | Dock A |", order1002);
		var state = run.ServerState;
		// Renames the drop location in the server's state under its lock; the phone shows the new
		// name only after logging out and back in, when references are loaded again.
		lock (state) state.ByID("qualityDropLocations", "07000000-0000-4000-8000-000000000011")["name"] = "Dock A East";
		run.Menu("Logout");
		phone.Tap("YES");
		run.Login("ann");
		run.See("| Dock A East |");
		// the list's drop location is no button of its own: a tap on it opens the order
		phone.Tap("Dock A East");
		run.See("Viewing Notes for Order #1002");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task LoginWithTwoSitesShowsTheSitesAndChangeSiteComesBackToThem()
	{
		await using var run = await PhoneRun.SignedInAsync("bob", "South Yard");
		var phone = run.Phone;
		run.See("Select Order");
		// Bob's South Yard has a single order.
		Assert.Equal(["Part Check #2001"], Orders(phone));
		Assert.Contains("Status | Available", phone.Screen());
		run.Menu("Change Site");
		run.See("Select Site");
		Assert.Equal(["North Yard", "South Yard"], Orders(phone));
		phone.Pick("North Yard");
		run.See("Select Order");
		Assert.Equal(["Special Project #1006", "Order #1005"], Orders(phone));
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task FailedLoginsStayOnTheLoginScreen()
	{
		await using var run = await PhoneRun.StartAsync();
		var phone = run.Phone;
		run.See("< Login >");
		foreach (var (email, password, title, message) in new[]
		{
			("ann", "wrong", "Login Failed", "Incorrect email or password."),
			("cal", "cal123", "Unable to Continue", "You don't have any sites with job types."),
		})
		{
			phone.Type("Email", email);
			phone.Type("Password", password);
			phone.Tap("Login");
			run.See("--- AlertDialog ---\n" + title + "\n" + message);
			phone.Tap("OK");
			run.Gone("AlertDialog");
			run.See("< Login >");
		}
		// Without the part statuses the reference load fails, so the user sees a generic error,
		// returns to login, and no order fetch happens within three seconds.
		lock (run.ServerState) run.ServerState.Seed.Remove("qualityPartStatuses");
		run.Login("ann", false);
		run.See("--- AlertDialog ---\nError\n");
		phone.Tap("OK");
		run.See("< Login >");
		Assert.False(phone.WaitFor(() => run.Commands.Contains("getQualityOrdersForSiteUser"), TimeSpan.FromSeconds(3)));
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task LoginWithTheClockOffAsksAboutTheDateAndTime()
	{
		// The device clock runs ten minutes off, more than the five minutes the server allows.
		await using var run = await PhoneRun.StartAsync("--clockOffsetMinutes", "10");
		var phone = run.Phone;
		run.Login("ann", false);
		run.See("Login Failed\nYour device's date and time differ from the server's by more than five minutes.\n\nWould you like to open the date and time settings to adjust this?");
		phone.Tap("NO");
		run.See("< Login >");
		Assert.DoesNotContain("Select Order", phone.Screen());
	}

	[Fact]
	public async Task RememberMeKeepsTheEmailAfterLogoutAndRestart()
	{
		await using var run = await PhoneRun.StartAsync();
		var phone = run.Phone;
		run.See("< Login >");
		phone.Type("Email", "ann");
		phone.Type("Password", "ann123");
		phone.Tap("Remember Me");
		phone.Tap("Login");
		run.See("Select Order");
		run.Menu("Logout");
		run.See("Confirm Logout\nAre you sure you'd like to log out?");
		phone.Tap("NO");
		Assert.Contains("Select Order", phone.Screen());
		run.Menu("Logout");
		run.See("Confirm Logout");
		phone.Tap("YES");
		// The email and Remember Me survive logout and a restart; the password does not.
		run.See("[Email: ann]\n[Password: ]\n[x] Remember Me");
		run.Restart();
		run.See("[Email: ann]\n[Password: ]\n[x] Remember Me");
	}

	[Fact]
	public async Task OrderListIsSortedAndFilteredByNumber()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		run.See("Select Order");
		// by priority, then location
		Assert.Equal(["Special Project #1006", "Order #1001", "Order #1002", "Order #1003", "Order #1005"], Orders(phone));
		phone.Type("Filter Quality Orders...", "1002");
		Assert.Equal(["Order #1002"], Orders(phone));
		phone.Pull();
		// Clearing the filter after a pull brings back all five orders.
		phone.Type("Filter Quality Orders...", "");
		Assert.Equal(5, Orders(phone).Count);
	}

	[Fact]
	public async Task PullToRefreshThenNoOrdersTapToRefresh()
	{
		await using var run = await PhoneRun.SignedInAsync("bob", "South Yard");
		var phone = run.Phone;
		run.See("Part Check #2001");
		// Another worker completes the only order, so the pull finds none and the filter field is
		// hidden.
		await CompleteCurrentJob(run, "bob", BobSouth, Order2001);
		phone.Pull();
		run.See("No Orders\nTap to refresh");
		Assert.Empty(Orders(phone));
		Assert.DoesNotContain("Filter Quality Orders", phone.Screen());
		phone.Tap("Tap to refresh");
		run.See("No Orders\nTap to refresh");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task OpeningPendingApprovalOrNoLongerStartableOrdersShowsANotice()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		run.See("Special Project #1006");
		// Two completions as bob leave order 1006 no longer startable for ann, whose list still
		// shows it until she opens it.
		await CompleteCurrentJob(run, "bob", BobNorth, Order1006);
		await CompleteCurrentJob(run, "bob", BobNorth, Order1006);
		foreach (var (order, notice) in new[] { ("Special Project #1006", "The requested Order is no longer startable."), ("Order #1003", "This Order is currently pending approval.") })
		{
			phone.Pick(order);
			run.See("Notice\n" + notice);
			phone.Tap("OK");
			run.See("Select Order");
		}
		// After the notice the order is gone from the list.
		Assert.DoesNotContain("Special Project #1006", Orders(phone));
	}

	[Fact]
	public async Task OpeningAnOrderShowsItsNotesThenTheWorkflowWithTheCurrentJobEditable()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		phone.Pick("Order #1002");
		run.See("Viewing Notes for Order #1002");
		phone.Tap("Close");
		run.See("Pull and Inspect Workflow");
		// phone.Run reads the handler list on the phone's side; closing the notes must unsubscribe
		// the notes modal from Preferences.Changed.
		Assert.DoesNotContain(phone.Run(() => Preferences.Changed.GetInvocationList()), handler => handler.Target is Modals.NoteViewerModal);
		var screen = phone.Screen();
		Assert.Contains("Order #1002\nPull\n[2] 2015 F-150 Transmission", screen);
		Assert.Matches(@"(?s)\nPull\nUpdated by Ann Archer.*\nInspect\nIs the grade as ordered\?\nYes\nNo\n.*\nShip\n", screen);
		Assert.Contains("Does the part match the order?\n< Yes >\n< No >\n< Not sure >\n< Cancel >\n< Pause >", screen);
		// Opening the order changed its status_id on the server.
		Assert.Equal("d7cd26b4-eb48-4d5f-9ed5-ff1d6cc40e7f", (string)(await run.Order("01000000-0000-4000-8000-000000001002"))["status_id"]);
		phone.Tap("Notes");
		run.See("Viewing Notes for Order #1002");
	}

	[Fact]
	public async Task AnsweringFollowsCompletenessAndPauseSubmitsTheWorkInProgress()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		phone.Pick("Order #1001");
		run.See("Pull and Inspect Workflow");
		// Order 1001 opens without showing notes first.
		Assert.DoesNotContain("Viewing Notes", phone.Screen());
		phone.Tap("Yes", "Is the part free of damage?");
		run.See("< Cancel >\n< Pause >");
		// Each answer is persisted at once, so the first answer of the first job is stored as
		// selected.
		await Saved(w => w?.qualityOrderWorkflowJobs[0].qualityOrderWorkflowJobQuestions[0].qualityOrderWorkflowJobQuestionAnswers[0].isSelected == true);
		// Answering the second question completes the job, so Pause becomes Complete; tapping the
		// same Yes again deselects it and Pause comes back.
		phone.Tap("Yes", "Does the part match the order?");
		run.See("< Cancel >\n< Complete >");
		phone.Tap("Yes", "Does the part match the order?");
		run.See("< Cancel >\n< Pause >");
		phone.Tap("Pause");
		run.See("Select Order");
		// Pause clears the stored work in progress and sets the order to Paused; reopening the
		// order shows who updated it.
		await Saved(w => w == null);
		Assert.Equal(Paused, (string)(await run.Order(Order1001))["status_id"]);
		phone.Pick("Order #1001");
		run.See("Updated by Ann Archer");
	}

	[Fact]
	public async Task CompletingOpensTheNextJobOfTheUsersKindsAndAFinishedWorkflowGoesBackToTheList()
	{
		await using var run = await PhoneRun.SignedInAsync("bob", "North Yard");
		var phone = run.Phone;
		phone.Pick("Special Project #1006");
		run.See("Part Check Workflow");
		phone.Tap("Yes", "Is the part in stock condition?");
		run.See("< Complete >");
		phone.Tap("Complete");
		// The next job, of a kind Bob holds, opens right away; completing it finishes the
		// workflow, and 1006 leaves the list.
		run.See("Completed by Bob Baker");
		run.See("Is the label correct?\n< Yes >\n< No >\n< Cancel >\n< Pause >");
		phone.Tap("Yes", "Is the label correct?");
		run.See("< Complete >");
		phone.Tap("Complete");
		run.See("Select Order");
		Assert.Equal(["Order #1005"], Orders(phone));
		Assert.Equal("da949223-9a81-44af-9c41-7aaa3740a0ca", (string)(await run.Order(Order1006))["status_id"]);
	}

	[Fact]
	public async Task CompletingAJobWhoseNextKindTheUserLacksGoesBackToTheList()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		phone.Pick("Special Project #1006");
		run.See("Part Check Workflow");
		// Ann lacks the next job's kind, so after Complete she returns to the list and the order
		// leaves it.
		phone.Tap("Yes");
		run.See("< Complete >");
		phone.Tap("Complete");
		run.See("Select Order");
		Assert.DoesNotContain("Special Project #1006", Orders(phone));
	}

	[Fact]
	public async Task CancelAsksBeforeDiscardingChangesAndReleasesTheJob()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		phone.Pick("Order #1001");
		run.See("< Cancel >");
		// With no changes, Cancel leaves at once without asking.
		phone.Tap("Cancel");
		run.See("Select Order");
		phone.Pick("Order #1001");
		run.See("< Cancel >");
		phone.Tap("Yes", "Is the part free of damage?");
		phone.Tap("Cancel");
		// With one change, Cancel asks first, and NO keeps the workflow open.
		run.See("Confirm Cancel\nAre you sure you'd like to discard 1 change?");
		phone.Tap("NO");
		Assert.Contains("Pull and Inspect Workflow", phone.Screen());
		phone.Tap("Cancel");
		run.See("Confirm Cancel");
		phone.Tap("YES");
		run.See("Select Order");
		// YES discards the change, clears the stored work and returns the order to New.
		await Saved(w => w == null);
		Assert.Equal(New, (string)(await run.Order(Order1001))["status_id"]);
	}

	[Fact]
	public async Task LogoutFromAWorkflowCancelsTheJobFirst()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		phone.Pick("Order #1001");
		run.See("< Cancel >");
		phone.Tap("Yes", "Is the part free of damage?");
		run.Menu("Logout");
		// Logout from an open workflow states how many changes it will discard; YES cancels the
		// job before showing the login screen, which leaves the order New.
		run.See("Confirm Logout\nAre you sure you'd like to log out? Your 1 change will be discarded.");
		phone.Tap("YES");
		run.See("< Login >");
		Assert.Equal(New, (string)(await run.Order(Order1001))["status_id"]);
	}
}
