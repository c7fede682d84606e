/*
 * End-to-end tests that drive the app through a phone object from PhoneRun. They tap, type and
 * read the rendered screen as text, and they check both what the screen shows and which server
 * commands went out, read from rig.Commands. Each test starts its own run with await using, so the
 * run is disposed when the test ends. Restart hands back a new phone, which is why the local phone
 * variable is reassigned after every Restart. Settings, the chosen scanner, the server address and
 * queued requests are expected to carry over a restart. Bluetooth flags and analytics events live
 * in static members, so their state is shared between tests.
 */
using Android.Bluetooth;
using LansaVo.Components;
using Plugin.Firebase.Analytics;

namespace LansaVo.Tests;

// The global menu, preferences, scanner, server address, offline queue, restart and analytics, each through the app on the stand-in phone
public class ChromeTests
{
	/// <summary>
	/// Upper bound for every WaitFor poll here: a condition not met within 20 seconds fails its
	/// assert instead of hanging the test.
	/// </summary>
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

	[Fact]
	public async Task MenuOffersItsEntriesPerScreenAndChangeSortingReordersTheList()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		// Before sign-in the menu offers only Preferences; after sign-in the order list adds the
		// refresh, sorting and logout entries.
		phone.Tap("Menu");
		rig.Shows("--- ChoiceListDialog ---\n* Preferences\n< Cancel >");
		phone.Tap("Cancel");
		rig.Login("ann");
		phone.Tap("Menu");
		rig.Shows("* Refresh Orders\n* Change Sorting\n* Preferences\n* Logout\n< Cancel >");
		rig.Pick("Change Sorting");
		// Each drag of one entry onto the other swaps the two, so after three drags By Customer
		// Ranking comes first, which is the order saved below.
		phone.Drag("By Customer Ranking", "By Priority");
		rig.Shows("* By Customer Ranking | {f0c9}\n* By Priority | {f0c9}");
		phone.Drag("By Customer Ranking", "By Priority");
		rig.Shows("* By Priority | {f0c9}\n* By Customer Ranking | {f0c9}");
		phone.Drag("By Customer Ranking", "By Priority");
		rig.Shows("* By Customer Ranking | {f0c9}\n* By Priority | {f0c9}");
		phone.Tap("Save");
		// With customer ranking first, Order #1002 heads the list.
		rig.Shows("[Filter Quality Orders...: ]\n* Order #1002");
		// Fetches are counted before the refresh, so the wait below passes only on a new
		// getQualityOrdersForSiteUser request, not on an earlier one.
		var fetches = rig.Commands.Count(c => c == "getQualityOrdersForSiteUser");
		rig.Menu("Refresh Orders");
		Assert.True(phone.WaitFor(() => rig.Commands.Count(c => c == "getQualityOrdersForSiteUser") > fetches, Wait));
		rig.Shows("[Filter Quality Orders...: ]\n* Order #1002");

		// Inside an order the menu swaps the list entries for order entries and keeps Preferences
		// and Logout.
		rig.Open("Order #1001");
		phone.Tap("Menu");
		rig.Shows("* Update Drop Location\n* Clear Barcode\n* Preferences\n* Logout\n< Cancel >");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task PreferencesChangeTheAppAtOnceAndSurviveARestart()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		// The expected colour is read from Styles.Themes, so the header check compares against the
		// same value the app applies.
		var dark = Styles.Themes.Find(t => t.Name == "Dark");
		rig.Login("ann");
		// The {f02a} button is expected only once developer mode and the disabled scanner are both
		// saved.
		Assert.DoesNotContain("{f02a}", phone.Screen());
		rig.Menu("Preferences");
		rig.Shows("< Light >");
		phone.Tap("Light");
		rig.Pick("Dark");
		phone.Tap("Developer Mode");
		phone.Tap("Scanner Disabled");
		phone.Tap("Save");
		// Save applies at once: the {f02a} button appears, the scanner banner goes away and the
		// header takes the dark theme's primary colour, all without a restart.
		rig.Shows("< {f02a} >");
		Assert.DoesNotContain("Scanner not connected", phone.Screen());
		Assert.Equal(dark.PrimaryColor, rig.Find<HeaderBar>().BackgroundColor);

		// {f02a} opens a dialog that feeds the typed text in as a scan; 4242 matches no listed
		// order, so the not-found message follows.
		phone.Tap("{f02a}");
		rig.Shows("[Simulate Scan: ");
		phone.Type("Simulate Scan", "4242");
		phone.Tap("Accept");
		rig.Shows("The order with number 4242 is not currently in your list.");

		// Restart hands back a new phone, and the old variable must not be used after it.
		phone = rig.Restart();
		Assert.Contains("< {f02a} >", phone.Screen());
		Assert.Equal(dark.PrimaryColor, rig.Find<HeaderBar>().BackgroundColor);
		// On the login screen a tap on {f03e} switches the theme to Dracula; the preferences
		// dialog after login shows that this choice was stored as well.
		phone.Tap("{f03e}");
		Assert.Equal(Styles.Themes.Find(t => t.Name == "Dracula").PrimaryColor, rig.Find<HeaderBar>().BackgroundColor);
		rig.Login("ann");
		rig.Shows("[Filter Quality Orders...: ]");
		Assert.DoesNotContain("Scanner not connected", phone.Screen());
		rig.Menu("Preferences");
		rig.Shows("< Dracula >\n[x]\n< Developer Mode >\n[x]\n< Scanner Disabled >");
	}

	[Fact]
	public async Task ScannerConnectsRemembersItsDeviceAndOpensScannedOrders()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		rig.Login("ann");
		phone.Tap("Scanner not connected, tap to connect");
		// The picker lists both devices; picking one connects it, and the banner disappears.
		rig.Shows("Select Scanner\n* Classic Scanner\n* LE Scanner");
		rig.Pick("LE Scanner");
		rig.Gone("Scanner not connected");
		// BC-77 is looked up as order number 77, which is not in the list.
		phone.Scan("BC-77");
		rig.Shows("Order Not Found\nThe order with number 77 is not currently in your list.");
		phone.Tap("OK");
		// Disconnect Scanner is offered in the menu only while a scanner is connected.
		rig.Menu("Disconnect Scanner");
		rig.Shows("Scanner not connected, tap to connect");
		// connected again, the scanner's one scan opens the order once
		phone.Tap("Scanner not connected, tap to connect");
		rig.Pick("LE Scanner");
		rig.Gone("Scanner not connected");
		phone.Scan("1001");
		rig.Shows("Order #1001\nPull");
		// Exactly one startQualityOrderWorkflowJob shows that the single scan opened the order
		// once.
		Assert.Equal(1, rig.Commands.Count(c => c == "startQualityOrderWorkflowJob"));
		phone.Tap("Cancel");
		rig.Menu("Disconnect Scanner");

		phone.Tap("Scanner not connected, tap to connect");
		rig.Pick("Classic Scanner");
		// Classic Scanner is chosen before the restart; after sign-in no banner shows, so the app
		// reconnected to the remembered device by itself.
		phone = rig.Restart();
		rig.Login("ann");
		rig.Shows("[Filter Quality Orders...: ]");
		Assert.DoesNotContain("Scanner not connected", phone.Screen());
		// two barcodes in one read of the classic scanner are two scans
		BluetoothAdapter.StandIn.Scan("77");
		phone.Scan("1001");
		rig.Shows("Order #1001\nPull");
	}

	[Fact]
	public async Task ScannerFailuresSayWhy()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		rig.Login("ann");
		// Each adapter flag is set before the tap and cleared after it, because the flags are
		// static and would otherwise leak into the next step or test.
		BluetoothAdapter.StandIn.AdapterDisabled = true;
		phone.Tap("Scanner not connected, tap to connect");
		rig.Shows("Bluetooth adapater not enabled.\n\nPlease enable bluetooth to make use of a scanner.");
		phone.Tap("OK");
		BluetoothAdapter.StandIn.AdapterDisabled = false;
		BluetoothAdapter.StandIn.AdapterMissing = true;
		phone.Tap("Scanner not connected, tap to connect");
		rig.Shows("Bluetooth adapater not found.\n\nA device with bluetooth is required to connect to a scanner.");
		phone.Tap("OK");
		BluetoothAdapter.StandIn.AdapterMissing = false;
		BluetoothAdapter.StandIn.ConnectFails = true;
		phone.Tap("Scanner not connected, tap to connect");
		rig.Pick("Classic Scanner");
		// The connect-failure dialog offers a retry: once ConnectFails is cleared, YES connects.
		rig.Shows("Failed to connect to 'Classic Scanner'.");
		BluetoothAdapter.StandIn.ConnectFails = false;
		phone.Tap("YES");
		rig.Gone("Scanner not connected");
	}

	[Fact]
	public async Task ServerAddressIsAskedByEightTapsOnTheLoginScreenOnly()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		// Eight taps on the version label open the server address entry, prefilled with the
		// current address.
		for (var i = 0; i < 8; i++) phone.Tap("Version");
		rig.Shows("[Enter Server Address: " + rig.ServerAddress + "]");
		phone.Type("Enter Server Address", "no server");
		phone.Tap("ACCEPT");
		rig.Shows("Invalid Server Address");
		phone.Tap("OK");
		// After the rejected address, one more tap does not reopen the entry; the loop below keeps
		// tapping, at most eight times, until it opens.
		phone.Tap("Version");
		Assert.DoesNotContain("EntryDialog", phone.Screen());
		var address = rig.ServerAddress.Replace("127.0.0.1", "localhost");
		for (var i = 0; i < 8 && !phone.Screen().Contains("EntryDialog"); i++) phone.Tap("Version");
		phone.Type("Enter Server Address", address);
		phone.Tap("ACCEPT");
		rig.Shows("< Version 1.0 - " + address + " >");

		// The new address is kept across a restart and used to sign in.
		phone = rig.Restart();
		Assert.Contains("< Version 1.0 - " + address + " >", phone.Screen());
		rig.Login("ann");
		rig.Shows("[Filter Quality Orders...: ]");
		// After sign-in the same eight taps only say that the server can be changed from the login
		// screen.
		for (var i = 0; i < 8; i++) phone.Tap("Version");
		rig.Shows("You can only change the server from the login screen.");
	}

	[Fact]
	public async Task OfflineRequestsFailUploadsWaitInTheQueueUntilOnlineAndSignedInAlsoAcrossARestart()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		rig.Login("ann");
		// the connection badge fakes a lost connection in developer mode only
		phone.Tap("{f1eb}");
		rig.Menu("Refresh Orders");
		rig.See("[Filter Quality Orders...: ]");
		Assert.DoesNotContain("AlertDialog", phone.Screen());
		rig.Menu("Preferences");
		phone.Tap("Developer Mode");
		phone.Tap("Save");
		// In developer mode the first tap fakes the loss, so the refresh fails; the second tap,
		// after OK, brings the connection back.
		phone.Tap("{f1eb}");
		rig.Menu("Refresh Orders");
		rig.Shows("Unable to connect to remote host, please check your internet connection.");
		phone.Tap("OK");
		phone.Tap("{f1eb}");
		// Opens order 1001, adds a photo and takes the phone offline at the next server answer, so
		// Pause fails with an error while the request stays queued, as the {f111} badge with count
		// 1 shows.
		void PauseWithAPhotoAsTheNetworkDrops()
		{
			rig.Open("Order #1001");
			rig.AddPhoto();
			phone.OfflineOnNextAnswer();
			phone.Tap("Pause");
			rig.Shows("Error\nUnable to connect to remote host, please check your internet connection.");
			phone.Tap("OK");
			rig.Shows("{f111}\n1");
		}
		// Counts the uploadFileData commands the server received, which is how many queued photos
		// got through.
		int Uploads() => rig.Commands.Count(c => c == "uploadFileData");

		PauseWithAPhotoAsTheNetworkDrops();
		phone.Tap("{f111}");
		rig.Shows("Unsynced Changes\nYou currently have 1 unsynced change.");
		phone.Tap("OK");
		// Going online drains the queue without further taps: one upload arrives and the {f058}
		// badge shows.
		phone.Online();
		Assert.True(phone.WaitFor(() => Uploads() == 1, Wait));
		rig.Shows("< {f058} >");
		phone.Tap("Cancel");

		PauseWithAPhotoAsTheNetworkDrops();
		// a stored request that can't be read back, ahead of it, is dropped
		var storage = App.CrossStorage.LocalMachine;
		await storage.InsertObject("Api.RequestQueue.1", await storage.GetObject("Api.RequestQueue.0", () => ""));
		await storage.InsertObject("Api.RequestQueue.0", "{");
		await storage.InsertObject("Api.RequestQueue.Length", 2);
		await storage.InsertObject("Api.RequestQueue.End", 2);
		await storage.Flush();
		phone = rig.Restart();
		rig.Shows("{f111}\n1");
		phone.Online();
		// Even online, the queued upload waits on the login screen until sign-in; only then does
		// the second upload arrive.
		phone.Tap("Try Again");
		rig.Shows("[Email: ");
		Assert.Equal(1, Uploads());
		rig.Login("ann");
		Assert.True(phone.WaitFor(() => Uploads() == 2, Wait));
		rig.Shows("< {f058} >");
	}

	[Fact]
	public async Task WorkInProgressIsOfferedAgainAfterSigningInUnlessTheServersCopyIsNewer()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		rig.Login("ann");
		rig.Open("Order #1001");
		rig.AddPhoto();
		rig.Shows("< 1 photo >");
		phone = rig.Restart();
		rig.Login("ann");
		// After a restart and sign-in, the unfinished workflow is opened again with its photo.
		rig.Shows("Pull and Inspect Workflow");
		rig.Shows("< 1 photo >");

		phone = rig.Restart();
		// meanwhile ann pauses the job from another device
		var signIn = await rig.SignIn("ann");
		var token = (string)signIn["sessionToken"];
		const string order = "01000000-0000-4000-8000-000000001001";
		var workflow = (await rig.Post(new { command = "getQualityOrderWorkflow", sessionToken = token, qualityOrder_id = order }))["qualityOrderWorkflow"];
		var current = (string)(await rig.Order(order))["currentQualityOrderWorkflowJob_id"];
		var paused = await rig.Post(new
		{
			command = "submitQualityOrderWorkflowJob", sessionToken = token, siteUser_id = (string)signIn["siteUsers"][0]["_id"], qualityOrder_id = order,
			qualityOrderWorkflowJob = new { _id = current }, qualityOrderWorkflowLastUpdatedTimestamp = (long)workflow["lastUpdatedTimestamp"],
		});
		Assert.True((bool)paused["ok"], paused.ToString());
		// Because the server's copy is newer, sign-in goes to the list and the local photo is not
		// offered.
		rig.Login("ann");
		rig.Shows("[Filter Quality Orders...: ]\n* Special Project #1006");
		Assert.DoesNotContain("1 photo", phone.Screen());
	}

	[Fact]
	public async Task CancelSubmitAndPhotoEventsReachAnalyticsWithTheirParameters()
	{
		await using var rig = await PhoneRun.StartAsync();
		var phone = rig.Phone;
		// LoggedEvents is static, so it is cleared first; the three events checked then come only
		// from this test's steps.
		FirebaseAnalyticsImplementation.LoggedEvents.Clear();
		rig.Login("ann");
		rig.Open("Order #1001");
		rig.AddPhoto();
		phone.Tap("Pause");
		rig.Shows("[Filter Quality Orders...: ]");
		rig.Open("Order #1005");
		phone.Tap("Cancel");
		rig.Shows("[Filter Quality Orders...: ]");
		// Waits for at least three events, then checks them in order: the photo, the Pause, which
		// logs as submitWorkflow, and the cancel, each ending with osName.
		Assert.True(phone.WaitFor(() => FirebaseAnalyticsImplementation.LoggedEvents.Count >= 3, Wait));
		var events = FirebaseAnalyticsImplementation.LoggedEvents.Select(e => e.Name + " " + string.Join(",", e.Parameters.Select(p => p.Key + "=" + p.Value))).ToList();
		Assert.Equal("addPhoto osName=Android", events[0]);
		Assert.Matches("^submitWorkflow qualityOrderId=01000000-0000-4000-8000-000000001001,workflowId=[-0-9a-f]{36},osName=Android$", events[1]);
		Assert.Matches("^cancelJob qualityOrderId=01000000-0000-4000-8000-000000001005,jobId=[-0-9a-f]{36},osName=Android$", events[2]);
	}
}
