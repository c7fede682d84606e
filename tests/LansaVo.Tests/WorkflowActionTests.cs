using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace LansaVo.Tests;

// Notes and photos, answer actions, approvals, commissions, alternate parts, order header and documents.
public class WorkflowActionTests
{
	/// <summary>
	/// The status_id the tests expect on an order once an answer or an alternate part is waiting
	/// for approval; an order with this status is refused when reopened from the list.
	/// </summary>
	const string Stalled = "e5a7e5b9-0932-482b-8f7b-70732ecc3305";
	/// <summary>
	/// Server ids of the orders the tests open as Order #1001, #1002 and #1005, used to read them
	/// back through the server's requests.
	/// </summary>
	const string Order1001 = "01000000-0000-4000-8000-000000001001", Order1002 = "01000000-0000-4000-8000-000000001002", Order1005 = "01000000-0000-4000-8000-000000001005";

	// A camera picture of this size with this EXIF orientation (1: none).
	static string Jpeg(int width, int height, int orientation)
	{
		using var bitmap = new SKBitmap(width, height);
		using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.SteelBlue);
		var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
		// The orientation is the only value that varies; every other byte stays fixed for each
		// picture.
		byte[] tiff = [0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0];
		// The segment length counts its own two length bytes, the six-byte Exif header and the
		// TIFF block: 2 + 6 + 26 = 34. This fits the low byte only because the high byte is
		// written as 0 and the TIFF block never grows.
		byte[] exif = [0xFF, 0xE1, 0, (byte)(tiff.Length + 8), .. "Exif\0\0"u8, .. tiff];
		var path = Path.Combine(Path.GetTempPath(), $"lansavo-{width}x{height}-{orientation}.jpg");
		// The segment goes right after the encoded JPEG's first two bytes, its start marker, so
		// readers meet the orientation before the image data. The file name holds the size and
		// orientation, so calls with the same arguments overwrite the same file.
		File.WriteAllBytes(path, [.. jpeg[..2], .. exif, .. jpeg[2..]]);
		return path;
	}

	static async Task<JObject> Workflow(PhoneRun run, string user, string order) =>
		(JObject)(await run.Ask(user, "getQualityOrderWorkflow", new JObject { ["qualityOrder_id"] = order }))["qualityOrderWorkflow"];

	// Pixel size of the photo the server serves, once the queued upload has come in.
	static async Task<string> ServedPhoto(PhoneRun run, string id)
	{
		// The upload is queued on the phone, so the server is polled up to 200 times, 100 ms
		// apart, for about 20 seconds. Returning "missing" makes a failed wait show up as a
		// readable mismatch in the caller's assertion.
		for (var i = 0; i < 200; i++)
		{
			var response = await PhoneRun.Http.GetAsync($"{run.ServerAddress}/file/{id}");
			if (response.IsSuccessStatusCode)
			{
				// Only the codec header is needed to read the pixel size, so the image is never
				// fully decoded.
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
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		// a stored photo that is no picture shows as the missing image
		lock (run.ServerState) run.ServerState.Files["03000000-0000-4000-8000-000000000001"] = "no picture"u8.ToArray();
		run.Open("Order #1002", "Bin was blocked, resumed later");
		phone.Tap("{f030}");
		// A 2000x1500 picture with orientation 6 is shown turned upright, 1500 wide by 2000 tall;
		// at 210 high that is 1500 × 210 / 2000 = 157.5, shown as 157. With orientation 1 it stays
		// 2000x1500, so 2000 × 210 / 1500 = 280, shown as 279.
		run.Shows("Add note and photos", "1 photo", "(image 210x210)");
		phone.Photo(Jpeg(2000, 1500, 6));
		phone.Tap("{f030}");
		phone.Photo(Jpeg(2000, 1500, 1));
		phone.Tap("{f030}");
		run.Shows("(image 157x210)", "(image 279x210)", "3 photos");
		// Tapping the placeholder asks to delete that stored photo; the 404 checks after the pause
		// prove the deletion reached the server.
		phone.Tap("(image 210x210)");
		run.Shows("Are you sure you'd like to delete this photo?");
		phone.Tap("YES");
		phone.Type("Notes", "Bin cleared, part pulled");
		run.Shows("2 photos");
		phone.Tap("Continue");
		run.Shows("< Bin cleared, part pulled >", "< 2 photos >");

		phone.Tap("Scratch on the case");
		run.Shows("Add note and photos");
		phone.Tap("(image 210x210)");
		phone.Tap("YES");
		phone.Tap("{f030}");
		phone.Type("Notes", "Deep scratch");
		run.Shows("(image 279x210)");
		phone.Tap("Continue");
		run.Shows("< Deep scratch >");
		Assert.DoesNotContain("(image 210x210)", phone.Screen());
		phone.Tap("Pause");
		run.Shows("Select Order");

		var job = (JObject)(await Workflow(run, "ann", Order1002))["qualityOrderWorkflowJobs"][0];
		var question = job["qualityOrderWorkflowJobQuestions"][0];
		Assert.Equal("Bin cleared, part pulled", (string)job["notes"]);
		Assert.Equal("Deep scratch", (string)question["notes"]);
		var sizes = new List<string>();
		// Three photos are expected: two on the job and the one taken for the question. Each is
		// awaited in turn, since each may still be in the upload queue.
		foreach (var id in job["photoFile_ids"].Concat(question["photoFile_ids"]))
		{
			sizes.Add(await ServedPhoto(run, (string)id));
		}
		// The served photos are cut down to 1440 on the long side: 2000x1500 becomes 1440x1080,
		// and the orientation-6 picture is served upright as 1080x1440. Sorting the sizes makes
		// the check independent of which upload finished first.
		Assert.Equal(["1080x1440", "1440x1080", "1440x1080"], sizes.Order());
		foreach (var removed in new[] { "03000000-0000-4000-8000-000000000001", "03000000-0000-4000-8000-000000000002" })
		{
			Assert.Equal(System.Net.HttpStatusCode.NotFound, (await PhoneRun.Http.GetAsync($"{run.ServerAddress}/file/{removed}")).StatusCode);
		}
		// Reopening the order after the pause shows the thumbnails again from the photos now
		// stored on the server, not from the earlier session.
		run.Open("Order #1002", "< Deep scratch >");
		run.Shows("(image 157x210)", "(image 279x210)");
		phone.Tap("No", "Is the part free of damage?");
		phone.Tap("Deep scratch");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task AnswerActionsAddNotesNotifySalesOfferThePartAndPauseForApproval()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		// Order #1001's first question is answered No here; its answer action opens the notes
		// modal, then offers the alternate parts, which are declined so only the note is kept.
		run.Open("Order #1001", "3 alternate parts available");
		phone.Tap("No");
		run.Shows("Add note and photos");
		phone.Type("Notes", "Cracked housing");
		phone.Tap("Continue");
		run.Shows("Stop Action", "Would you like to use an alternate part? 3 are available.");
		phone.Tap("NO");
		run.Shows("< Cracked housing >");

		// The second question's No notifies the salesperson, which the server records as
		// notifySales on that question.
		phone.Tap("No #2");
		run.Shows("Notify Salesperson");
		phone.Type("Notes", "Color differs");
		phone.Tap("Continue");
		run.Shows("< Color differs >");

		// A Not sure answer needs immediate approval, so Continue submits an approval whose
		// message is the internal notes and sends the app back to the order list.
		phone.Tap("Not sure");
		run.Shows("1 answer requires immediate approval.");
		phone.Type("Internal Notes", "Check the shade");
		phone.Tap("Continue");
		run.Shows("Select Order");

		var workflow = await Workflow(run, "ann", Order1001);
		var questions = workflow["qualityOrderWorkflowJobs"][0]["qualityOrderWorkflowJobQuestions"];
		Assert.False((bool)workflow["qualityOrderWorkflowJobs"][0]["isComplete"]);
		Assert.Equal("Cracked housing", (string)questions[0]["notes"]);
		Assert.True((bool)questions[1]["notifySales"]);
		// The job stays incomplete, exactly one approval exists, and the order is marked as
		// stalled; reopening it from the list is refused with the pending message.
		var approval = Assert.Single(workflow["qualityOrderApprovals"]);
		Assert.Equal(["salesperson", "Pending", "Check the shade"], new[] { "kind", "status", "message" }.Select(k => (string)approval[k]));
		Assert.Equal(Stalled, (string)(await run.Order(Order1001))["status_id"]);
		phone.Pick("Order #1001");
		run.Shows("This Order is currently pending approval.");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task ApprovalsAreGatheredAtSubmitAndShownOnTheirJob()
	{
		// Bob has several sites, so SignedInAsync picks North Yard before the order list shows.
		await using var run = await PhoneRun.SignedInAsync("bob", "North Yard");
		var phone = run.Phone;
		run.Open("Order #1005", "Approved by Sam Sales");
		run.Shows("Was awaiting salesperson approval", "Internal Notes: Bracket missing", "Completion Notes: Customer accepts");
		// The third question is answered and the second is skipped, then completing the job brings
		// up the warning about commissions that still need updating; YES completes it anyway.
		phone.Tap("Yes #3");
		phone.Tap("Skip");
		phone.Tap("Complete #2");
		run.Shows("You have commissions that need updated. Would you like to continue anyways?");
		phone.Tap("YES");
		run.Shows("Completed by Bob Baker", "Is the part packed and labeled?");

		// A No on the third job is not immediate, so its approval is gathered only when the job is
		// paused and the pause is confirmed.
		phone.Tap("No #4");
		phone.Tap("Pause");
		phone.Tap("YES");
		run.Shows("1 answer requires approval.");
		phone.Photo(Jpeg(800, 600, 1));
		phone.Tap("{f030}");
		phone.Type("Internal Notes", "Label printer down");
		run.Shows("1 photo");
		phone.Tap("Continue");
		run.Shows("Select Order");

		var workflow = await Workflow(run, "bob", Order1005);
		var ship = workflow["qualityOrderWorkflowJobs"][2];
		// The new approval is found by the shipping job's id; Order #1005 already holds an
		// approved one for another job.
		var approval = workflow["qualityOrderApprovals"].Single(a => (string)a["qualityOrderWorkflowJob_id"] == (string)ship["_id"]);
		Assert.Equal(["Pending", "Label printer down"], new[] { "status", "message" }.Select(k => (string)approval[k]));
		// An 800x600 picture is below the 1440 limit, so it is served at its own size.
		Assert.Equal("800x600", await ServedPhoto(run, (string)ship["photoFile_ids"].Single()));
		run.Open("Order #1005", "Awaiting salesperson approval");
		run.Shows("Internal Notes: Label printer down");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task CommissionsPermissionUpdatesResetsAndCompletesTheCommission()
	{
		await using var run = await PhoneRun.SignedInAsync("bob", "North Yard");
		var phone = run.Phone;
		run.Open("Order #1005", "[Approved: 0]");
		run.Shows("Suggested\n$5.00\nRequested\n$6.00", "[Notes: Stuck bolts: ]");
		phone.Tap("Yes #3");
		phone.Tap("Skip");
		phone.Tap("Complete #2");
		run.Shows("You have commissions that need updated.");
		// Declining the commissions warning leaves the job open so the commission can be edited
		// first.
		phone.Tap("NO");
		run.Shows("< Complete >");

		// A non-number is refused with a dialog before anything is sent.
		phone.Type("Approved", "six");
		phone.Tap("Update");
		run.Shows("Please enter a valid number.");
		phone.Tap("OK");
		phone.Type("Approved", "6");
		phone.Type("Penalty", "1.5");
		phone.Tap("Complete");
		phone.Type("Notes: Stuck bolts", "Slow pull");
		// Payout is approved minus penalty: 6 − 1.5 = 4.50.
		run.Shows("Payout\n$4.50", "[x] Complete");
		phone.Tap("Update");
		run.Gone("Updating Commission");
		var pull = (await Workflow(run, "bob", Order1005))["qualityOrderWorkflowJobs"][0];
		// The server keeps amounts scaled by 10000: 6 becomes 60000, 1.5 becomes 15000 and 4.50
		// becomes 45000. The timestamp must have moved off the 999999999999999 value it is
		// compared against.
		Assert.Equal([60000L, 15000L, 45000L], new[] { "finalCommissionApproved", "finalCommissionPenalty", "finalCommission" }.Select(k => (long)pull[k]));
		Assert.Equal("Slow pull", (string)pull["finalCommissionNotes"]);
		Assert.True((bool)pull["finalCommissionUpdated"]);
		Assert.NotEqual(999999999999999L, (long)pull["finalCommissionTimestamp"]);

		// Typing 9 changes the payout on screen at once (9 − 1.5 = 7.50), but Reset, once
		// confirmed, restores the saved 6 and 4.50.
		phone.Type("Approved", "9");
		run.Shows("Payout\n$7.50");
		phone.Tap("Reset");
		phone.Tap("YES");
		run.Shows("[Approved: 6]", "Payout\n$4.50");

		// With the commission updated, completing the job no longer raises the commissions
		// warning.
		phone.Tap("Complete #2");
		run.Shows("Completed by Bob Baker");
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task CompletingAPaidJobAsksForTheCommission()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		run.Open("Order #1001", "3 alternate parts available");
		phone.Tap("Yes");
		phone.Tap("Yes #2");
		phone.Tap("Complete");
		run.Shows("Suggested Commission\n$5.00", "[Requested Commission: 0]");
		// Each bad amount, a non-number and a negative value, raises its own error dialog that
		// must be dismissed before the next try.
		foreach (var (typed, error) in new[] { ("abc", "Please enter a valid number."), ("-2", "Amount must be positive.") })
		{
			phone.Type("Requested Commission", typed);
			phone.Tap("Continue");
			run.Shows(error);
			phone.Tap("OK");
		}
		phone.Type("Requested Commission", "7.5");
		phone.Type("Notes", "Two stuck bolts");
		phone.Tap("Continue");
		run.Shows("Completed by Ann Archer", "Is the grade as ordered?");
		var pull = (await Workflow(run, "ann", Order1001))["qualityOrderWorkflowJobs"][0];
		// The requested 7.5 is stored scaled by 10000 as 75000.
		Assert.Equal(75000L, (long)pull["requestedCommission"]);
		Assert.Equal("Two stuck bolts", (string)pull["commissionNotes"]);
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task AlternatePartIsAttachedRefusedOrSentForApproval()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		// Picks a part with the Wrong part reason and a typed reason, then waits for the outcome
		// dialog and dismisses it.
		void Use(string part, string outcome)
		{
			run.Shows("Alternate Parts for #1001");
			phone.Pick(part);
			phone.Tap("Tap to select a reason");
			run.Pick("Wrong part");
			phone.Type("Reason", "customer asked");
			phone.Tap("Use Part");
			run.Shows(outcome);
			phone.Tap("OK");
		}
		run.Open("Order #1001", "3 alternate parts available");
		phone.Tap("3 alternate parts available");
		// INV-7101 is attached directly: the order's inventoryNumber changes and one fewer
		// alternate part is offered.
		Use("INV-7101", "The alternate part has been attached, and the new job has been started.");
		run.Shows("INV-7101", "2 alternate parts available");
		Assert.Equal("INV-7101", (string)(await run.Order(Order1001))["inventoryNumber"]);

		phone.Tap("2 alternate parts available");
		// INV-7103 is on hold, so it is refused and the app returns to the order list.
		Use("INV-7103", "Alternate part INV-7103 is on hold: reserved for a counter sale.");
		run.Shows("Select Order");

		run.Open("Order #1001", "2 alternate parts available");
		phone.Tap("No");
		phone.Tap("Continue");
		// Reaching the alternate parts through a No answer's stop action sends the pick for
		// approval, which stalls the order and names the part in the approval message.
		run.Shows("Would you like to use an alternate part? 2 are available.");
		phone.Tap("YES");
		Use("INV-7102", "Your request to use an alternate part has been submitted.");
		run.Shows("Select Order");
		Assert.Equal(Stalled, (string)(await run.Order(Order1001))["status_id"]);
		Assert.Contains("INV-7102", (string)(await Workflow(run, "ann", Order1001))["qualityOrderApprovals"].Single()["message"]);
		Assert.Empty(phone.Errors);
	}

	[Fact]
	public async Task OrderHeaderDropLocationBarcodeAndDocuments()
	{
		await using var run = await PhoneRun.SignedInAsync("ann");
		var phone = run.Phone;
		run.Open("Order #1001", "BC1001");
		run.Menu("Update Drop Location");
		run.Pick("Dock B");
		run.Shows("< Dock B >");
		run.Menu("Clear Barcode");
		run.Shows("Are you sure you'd like to clear the current barcode?");
		phone.Tap("YES");
		run.Gone("BC1001");
		var order = await run.Order(Order1001);
		// The picked drop location Dock B is stored by its id, and clearing the barcode stores an
		// empty string.
		Assert.Equal(["07000000-0000-4000-8000-000000000012", ""], new[] { "qualityDropLocation_id", "barcode" }.Select(k => (string)order[k]));
		phone.Tap("Menu");
		run.Shows("* Update Drop Location");
		// Once the barcode is empty, the menu stops offering Clear Barcode.
		Assert.DoesNotContain("Clear Barcode", phone.Screen());
		phone.Tap("Cancel");

		foreach (var (link, title) in new[] { ("View work order", "Work Order WO-5001"), ("View cut sheet", "Cut Sheet - Order 1001"), ("View order", "Quality Order 1001") })
		{
			phone.Tap(link);
			run.Shows("(pdf)\n" + title);
			phone.Tap("Close");
			run.Shows(link);
		}
		// Pointing the work order at a file id the server does not hold makes the viewer fail with
		// the server's 404 in an error dialog, and no PDF opens.
		lock (run.ServerState) run.ServerState.ByID("qualityOrders", Order1001)["workOrderPDF_id"] = "02000000-0000-4000-8000-000000009999";
		phone.Tap("View work order");
		run.Shows("Error\nResponse status code does not indicate success: 404 (Not Found).");
		phone.Tap("OK");
		run.Shows("View work order");
		Assert.DoesNotContain("(pdf)", phone.Screen());
		phone.Tap("Cancel");
		run.Open("Order #1002", "View cut sheet");
		phone.Tap("View cut sheet");
		// Order #1002's cut sheet is a picture, so it opens in the image viewer and not the PDF
		// viewer.
		run.Shows("(image 24x32)\n< Close >");
		Assert.Empty(phone.Errors);
	}
}
