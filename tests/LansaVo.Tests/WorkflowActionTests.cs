using System.Text;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using StandInDevice;

namespace LansaVo.Tests;

// Issue 7: notes and photos, answer actions, approvals, commissions, alternate parts, order header and documents.
public class WorkflowActionTests
{
	const string Stalled = "e5a7e5b9-0932-482b-8f7b-70732ecc3305";
	const string Order1001 = "01000000-0000-4000-8000-000000001001", Order1002 = "01000000-0000-4000-8000-000000001002", Order1005 = "01000000-0000-4000-8000-000000001005";
	static readonly HttpClient Http = new HttpClient();

	static void See(Phone phone, params string[] texts) =>
		Assert.True(phone.WaitFor(() => texts.All(phone.Screen().Contains), TimeSpan.FromSeconds(20)), string.Join(", ", texts) + " not on\n" + phone.Screen());

	static async Task<PhoneRun> SignIn(string user)
	{
		var run = await PhoneRun.StartAsync();
		var phone = run.Phone;
		See(phone, "< Login >");
		phone.Type("Email", user);
		phone.Type("Password", user + "123");
		phone.Tap("Login");
		if (user == "bob")
		{
			See(phone, "North Yard");
			phone.Pick("North Yard");
		}
		See(phone, "Select Order");
		return run;
	}

	static void Open(Phone phone, string order, string shows)
	{
		phone.Pick(order);
		Assert.True(phone.WaitFor(() => phone.Screen().Contains(shows) || phone.Screen().Contains("Viewing Notes"), TimeSpan.FromSeconds(20)), phone.Screen());
		if (phone.Screen().Contains("Viewing Notes")) phone.Tap("Close");
		See(phone, shows);
	}

	// A camera picture of this size with this EXIF orientation (1: none).
	static string Jpeg(int width, int height, int orientation)
	{
		using var bitmap = new SKBitmap(width, height);
		using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.SteelBlue);
		var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
		byte[] tiff = [0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0];
		byte[] exif = [0xFF, 0xE1, 0, (byte)(tiff.Length + 8), .. "Exif\0\0"u8, .. tiff];
		var path = Path.Combine(Path.GetTempPath(), $"lansavo-{width}x{height}-{orientation}.jpg");
		File.WriteAllBytes(path, [.. jpeg[..2], .. exif, .. jpeg[2..]]);
		return path;
	}

	// What the server holds, asked as that user.
	static async Task<JObject> Ask(PhoneRun run, string user, string command, JObject fields)
	{
		async Task<JObject> Post(JObject body) =>
			JObject.Parse(await (await Http.PostAsync(run.ServerAddress + "/request", new StringContent(body.ToString(), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
		var signIn = await Post(new JObject { ["command"] = "signIn", ["email"] = user, ["password"] = user + "123", ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
		fields["command"] = command;
		fields["sessionToken"] = signIn["sessionToken"];
		return await Post(fields);
	}

	static async Task<JObject> Workflow(PhoneRun run, string user, string order) =>
		(JObject)(await Ask(run, user, "getQualityOrderWorkflow", new JObject { ["qualityOrder_id"] = order }))["qualityOrderWorkflow"];

	static async Task<JObject> Order(PhoneRun run, string order) =>
		(JObject)(await Ask(run, "ann", "getQualityOrder", new JObject { ["qualityOrder_id"] = order }))["qualityOrder"];

	// Pixel size of the photo the server serves, once the queued upload has come in.
	static async Task<string> ServedPhoto(PhoneRun run, string id)
	{
		for (var i = 0; i < 200; i++)
		{
			var response = await Http.GetAsync($"{run.ServerAddress}/file/{id}");
			if (response.IsSuccessStatusCode)
			{
				using var codec = SKCodec.Create(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
				return $"{codec.Info.Width}x{codec.Info.Height}";
			}
			await Task.Delay(100);
		}
		return "missing";
	}

	[Fact]
	public async Task NotesAndPhotosOnTheJobAndAQuestionReachTheServer()
	{
		await using var run = await SignIn("ann");
		var phone = run.Phone;
		Open(phone, "Order #1002", "Bin was blocked, resumed later");
		phone.Tap("{f030}");
		See(phone, "Add note and photos", "1 photo");
		phone.Photo(Jpeg(2000, 1500, 6));
		phone.Tap("{f030}");
		phone.Photo(Jpeg(2000, 1500, 1));
		phone.Tap("{f030}");
		See(phone, "(image 157x210)", "(image 279x210)", "3 photos");
		phone.Tap("(image 210x210)");
		See(phone, "Are you sure you'd like to delete this photo?");
		phone.Tap("YES");
		phone.Type("Notes", "Bin cleared, part pulled");
		See(phone, "2 photos");
		phone.Tap("Continue");
		See(phone, "< Bin cleared, part pulled >", "< 2 photos >");

		phone.Tap("Scratch on the case");
		See(phone, "Add note and photos");
		phone.Tap("(image 210x210)");
		phone.Tap("YES");
		phone.Tap("{f030}");
		phone.Type("Notes", "Deep scratch");
		See(phone, "(image 279x210)");
		phone.Tap("Continue");
		See(phone, "< Deep scratch >");
		Assert.DoesNotContain("(image 210x210)", phone.Screen());
		phone.Tap("Pause");
		See(phone, "Select Order");

		var job = (JObject)(await Workflow(run, "ann", Order1002))["qualityOrderWorkflowJobs"][0];
		var question = job["qualityOrderWorkflowJobQuestions"][0];
		Assert.Equal("Bin cleared, part pulled", (string)job["notes"]);
		Assert.Equal("Deep scratch", (string)question["notes"]);
		var sizes = new List<string>();
		foreach (var id in job["photoFile_ids"].Concat(question["photoFile_ids"]))
		{
			sizes.Add(await ServedPhoto(run, (string)id));
		}
		Assert.Equal(["1080x1440", "1440x1080", "1440x1080"], sizes.Order());
		foreach (var removed in new[] { "03000000-0000-4000-8000-000000000001", "03000000-0000-4000-8000-000000000002" })
		{
			Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Http.GetAsync($"{run.ServerAddress}/file/{removed}")).StatusCode);
		}
		Open(phone, "Order #1002", "< Deep scratch >");
		See(phone, "(image 157x210)", "(image 279x210)");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task AnswerActionsAddNotesNotifySalesOfferThePartAndPauseForApproval()
	{
		await using var run = await SignIn("ann");
		var phone = run.Phone;
		Open(phone, "Order #1001", "3 alternate parts available");
		phone.Tap("No");
		See(phone, "Add note and photos");
		phone.Type("Notes", "Cracked housing");
		phone.Tap("Continue");
		See(phone, "Stop Action", "Would you like to use an alternate part? 3 are available.");
		phone.Tap("NO");
		See(phone, "< Cracked housing >");

		phone.Tap("No #2");
		See(phone, "Notify Salesperson");
		phone.Type("Notes", "Color differs");
		phone.Tap("Continue");
		See(phone, "< Color differs >");

		phone.Tap("Not sure");
		See(phone, "1 answer requires immediate approval.");
		phone.Type("Internal Notes", "Check the shade");
		phone.Tap("Continue");
		See(phone, "Select Order");

		var workflow = await Workflow(run, "ann", Order1001);
		var questions = workflow["qualityOrderWorkflowJobs"][0]["qualityOrderWorkflowJobQuestions"];
		Assert.False((bool)workflow["qualityOrderWorkflowJobs"][0]["isComplete"]);
		Assert.Equal("Cracked housing", (string)questions[0]["notes"]);
		Assert.True((bool)questions[1]["notifySales"]);
		var approval = Assert.Single(workflow["qualityOrderApprovals"]);
		Assert.Equal(["salesperson", "Pending", "Check the shade"], new[] { "kind", "status", "message" }.Select(k => (string)approval[k]));
		Assert.Equal(Stalled, (string)(await Order(run, Order1001))["status_id"]);
		phone.Pick("Order #1001");
		See(phone, "This Order is currently pending approval.");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task ApprovalsAreGatheredAtSubmitAndShownOnTheirJob()
	{
		await using var run = await SignIn("bob");
		var phone = run.Phone;
		Open(phone, "Order #1005", "Approved by Sam Sales");
		See(phone, "Was awaiting salesperson approval", "Internal Notes: Bracket missing", "Completion Notes: Customer accepts");
		phone.Tap("Yes #3");
		phone.Tap("Skip");
		phone.Tap("Complete #2");
		See(phone, "You have commissions that need updated. Would you like to continue anyways?");
		phone.Tap("YES");
		See(phone, "Completed by Bob Baker", "Is the part packed and labeled?");

		phone.Tap("No #4");
		phone.Tap("Pause");
		phone.Tap("YES");
		See(phone, "1 answer requires approval.");
		phone.Photo(Jpeg(800, 600, 1));
		phone.Tap("{f030}");
		phone.Type("Internal Notes", "Label printer down");
		See(phone, "1 photo");
		phone.Tap("Continue");
		See(phone, "Select Order");

		var workflow = await Workflow(run, "bob", Order1005);
		var ship = workflow["qualityOrderWorkflowJobs"][2];
		var approval = workflow["qualityOrderApprovals"].Single(a => (string)a["qualityOrderWorkflowJob_id"] == (string)ship["_id"]);
		Assert.Equal(["Pending", "Label printer down"], new[] { "status", "message" }.Select(k => (string)approval[k]));
		Assert.Equal("800x600", await ServedPhoto(run, (string)ship["photoFile_ids"].Single()));
		Open(phone, "Order #1005", "Awaiting salesperson approval");
		See(phone, "Internal Notes: Label printer down");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task CommissionsPermissionUpdatesResetsAndCompletesTheCommission()
	{
		await using var run = await SignIn("bob");
		var phone = run.Phone;
		Open(phone, "Order #1005", "[Approved: 0]");
		See(phone, "Suggested\n$5.00\nRequested\n$6.00", "[Notes: Stuck bolts: ]");
		phone.Tap("Yes #3");
		phone.Tap("Skip");
		phone.Tap("Complete #2");
		See(phone, "You have commissions that need updated.");
		phone.Tap("NO");
		See(phone, "< Complete >");

		phone.Type("Approved", "6");
		phone.Type("Penalty", "1.5");
		phone.Tap("Complete");
		phone.Type("Notes: Stuck bolts", "Slow pull");
		See(phone, "Payout\n$4.50", "[x] Complete");
		phone.Tap("Update");
		Assert.True(phone.WaitFor(() => !phone.Screen().Contains("Updating Commission"), TimeSpan.FromSeconds(20)));
		var pull = (await Workflow(run, "bob", Order1005))["qualityOrderWorkflowJobs"][0];
		Assert.Equal([60000L, 15000L, 45000L], new[] { "finalCommissionApproved", "finalCommissionPenalty", "finalCommission" }.Select(k => (long)pull[k]));
		Assert.Equal("Slow pull", (string)pull["finalCommissionNotes"]);
		Assert.True((bool)pull["finalCommissionUpdated"]);
		Assert.NotEqual(999999999999999L, (long)pull["finalCommissionTimestamp"]);

		phone.Type("Approved", "9");
		See(phone, "Payout\n$7.50");
		phone.Tap("Reset");
		phone.Tap("YES");
		See(phone, "[Approved: 6]", "Payout\n$4.50");

		phone.Tap("Complete #2");
		See(phone, "Completed by Bob Baker");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task CompletingAPaidJobAsksForTheCommission()
	{
		await using var run = await SignIn("ann");
		var phone = run.Phone;
		Open(phone, "Order #1001", "3 alternate parts available");
		phone.Tap("Yes");
		phone.Tap("Yes #2");
		phone.Tap("Complete");
		See(phone, "Suggested Commission\n$5.00", "[Requested Commission: 0]");
		foreach (var (typed, error) in new[] { ("abc", "Please enter a valid number."), ("-2", "Amount must be positive.") })
		{
			phone.Type("Requested Commission", typed);
			phone.Tap("Continue");
			See(phone, error);
			phone.Tap("OK");
		}
		phone.Type("Requested Commission", "7.5");
		phone.Type("Notes", "Two stuck bolts");
		phone.Tap("Continue");
		See(phone, "Completed by Ann Archer", "Is the grade as ordered?");
		var pull = (await Workflow(run, "ann", Order1001))["qualityOrderWorkflowJobs"][0];
		Assert.Equal(75000L, (long)pull["requestedCommission"]);
		Assert.Equal("Two stuck bolts", (string)pull["commissionNotes"]);
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task AlternatePartIsAttachedRefusedOrSentForApproval()
	{
		await using var run = await SignIn("ann");
		var phone = run.Phone;
		void Use(string part, string outcome)
		{
			See(phone, "Alternate Parts for #1001");
			phone.Pick(part);
			phone.Tap("Tap to select a reason");
			See(phone, "* Wrong part");
			phone.Pick("Wrong part");
			phone.Type("Reason", "customer asked");
			phone.Tap("Use Part");
			See(phone, outcome);
			phone.Tap("OK");
		}
		Open(phone, "Order #1001", "3 alternate parts available");
		phone.Tap("3 alternate parts available");
		Use("INV-7101", "The alternate part has been attached, and the new job has been started.");
		See(phone, "INV-7101", "2 alternate parts available");
		Assert.Equal("INV-7101", (string)(await Order(run, Order1001))["inventoryNumber"]);

		phone.Tap("2 alternate parts available");
		Use("INV-7103", "Alternate part INV-7103 is on hold: reserved for a counter sale.");
		See(phone, "Select Order");

		Open(phone, "Order #1001", "2 alternate parts available");
		phone.Tap("No");
		phone.Tap("Continue");
		See(phone, "Would you like to use an alternate part? 2 are available.");
		phone.Tap("YES");
		Use("INV-7102", "Your request to use an alternate part has been submitted.");
		See(phone, "Select Order");
		Assert.Equal(Stalled, (string)(await Order(run, Order1001))["status_id"]);
		Assert.Contains("INV-7102", (string)(await Workflow(run, "ann", Order1001))["qualityOrderApprovals"].Single()["message"]);
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task OrderHeaderDropLocationBarcodeAndDocuments()
	{
		await using var run = await SignIn("ann");
		var phone = run.Phone;
		Open(phone, "Order #1001", "BC1001");
		phone.Tap("Menu");
		phone.Pick("Update Drop Location");
		See(phone, "* Dock B");
		phone.Pick("Dock B");
		See(phone, "< Dock B >");
		phone.Tap("Menu");
		phone.Pick("Clear Barcode");
		See(phone, "Are you sure you'd like to clear the current barcode?");
		phone.Tap("YES");
		Assert.True(phone.WaitFor(() => !phone.Screen().Contains("BC1001"), TimeSpan.FromSeconds(20)), phone.Screen());
		var order = await Order(run, Order1001);
		Assert.Equal(["07000000-0000-4000-8000-000000000012", ""], new[] { "qualityDropLocation_id", "barcode" }.Select(k => (string)order[k]));
		phone.Tap("Menu");
		See(phone, "* Update Drop Location");
		Assert.DoesNotContain("Clear Barcode", phone.Screen());
		phone.Tap("Cancel");

		foreach (var (link, title) in new[] { ("View work order", "Work Order WO-5001"), ("View cut sheet", "Cut Sheet - Order 1001"), ("View order", "Quality Order 1001") })
		{
			phone.Tap(link);
			See(phone, "(pdf)\n" + title);
			phone.Tap("Close");
			See(phone, link);
		}
		phone.Tap("Cancel");
		Open(phone, "Order #1002", "View cut sheet");
		phone.Tap("View cut sheet");
		See(phone, "(image 24x32)\n< Close >");
		Assert.Empty(phone.Errors);
	}
}
