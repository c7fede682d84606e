/*
 * Unit tests of the message layer. They check how RequestConverter serializes a request, how the
 * two async queues behave under concurrent use, and how a queued request is written to JSON and
 * read back into its concrete type.
 */
using LansaVo.Datatier.Maindefs;
using LansaVo.Datatier.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaVo.Tests;

public class MessageTests
{
	/// <summary>
	/// Builds a job with one answered question. Original is cloned before the upload and removal
	/// lists are filled, so those entries exist only on the job itself.
	/// </summary>
	static QualityOrderWorkflowJob Job()
	{
		var job = new QualityOrderWorkflowJob { _id = "job-1", notes = "scratched", photoFile_ids = { "f1", "f2" } };
		job.qualityOrderWorkflowJobQuestions.Add(new QualityOrderWorkflowJobQuestion
		{
			_id = "q-1",
			qualityOrderWorkflowJobQuestionAnswers = { new QualityOrderWorkflowJobQuestionAnswer { _id = "a-1", isSelected = true } }
		});
		job.Original = Utils.Clone(job);
		job.FileNamesToUpload.Add("local.jpg");
		job.PhotoFileIDsToRemove.Add("f2");
		return job;
	}

	[Fact]
	public void RequestGoesOutWithoutItsClientOnlyMembersAlsoWhenNested()
	{
		var request = new SubmitQualityOrderWorkflowJobRequest
		{
			siteUser_id = "su-1",
			qualityOrder_id = "qo-1",
			qualityOrderWorkflowJob = Job(),
			qualityOrderApprovals = { new QualityOrderApproval { kind = QualityOrderApprovalKind.role } },
			fileCountsToAllocateForPhotosMap = { { "job-1", 1 } },
		};
		// Set to true so the test shows that IsQueued is left out even when it holds a non-default
		// value.
		request.IsQueued = true;

		// as Api.MakeJsonRequest sends it
		var sent = JObject.Parse(JsonConvert.SerializeObject(request, Formatting.None, new RequestConverter()));

		// command comes from the request type, not from any field set above, and the enum kind
		// goes out by name.
		Assert.Equal("submitQualityOrderWorkflowJob", (string)sent["command"]);
		Assert.Equal("su-1", (string)sent["siteUser_id"]);
		Assert.Equal(1L, (long)sent["fileCountsToAllocateForPhotosMap"]["job-1"]);
		Assert.Equal("role", (string)sent["qualityOrderApprovals"][0]["kind"]);
		foreach (var name in new[] { "ResponseType", "IsQueued", "QueuedTimestamp" })
			Assert.Null(sent[name]);

		var job = (JObject)sent["qualityOrderWorkflowJob"];
		Assert.Equal("scratched", (string)job["notes"]);
		Assert.Equal(2, job["photoFile_ids"].Count());
		Assert.True((bool)job["qualityOrderWorkflowJobQuestions"][0]["qualityOrderWorkflowJobQuestionAnswers"][0]["isSelected"]);
		// The client-only members of the nested job are dropped as well.
		foreach (var name in new[] { "FileNamesToUpload", "PhotoFileIDsToRemove", "Original", "HasPhotos", "IsComplete" })
			Assert.Null(job[name]);
	}

	[Fact]
	public async Task TaskQueueRunsEveryTaskEnqueuedFromManyThreads()
	{
		var queue = new AsyncTaskQueue<int>();
		// Eight threads each enqueue 2000 tasks returning 0 to 1999, 16000 tasks in all.
		var lists = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Run(() => Enumerable.Range(0, 2000).Select(i => queue.Enqueue(() => Task.FromResult(i))).ToList())));
		var all = Task.WhenAll(lists.SelectMany(list => list));
		// Fails if the tasks have not all finished within 20 seconds, rather than waiting forever.
		Assert.Same(all, await Task.WhenAny(all, Task.Delay(TimeSpan.FromSeconds(20))));
		// Each thread's values sum to 1999 × 2000 / 2 = 1999000, and eight threads give 8 × 1999 ×
		// 1000.
		Assert.Equal(8 * 1999 * 1000, (await all).Sum());
	}

	[Fact]
	public async Task PriorityQueueKeepsAnItemQueuedTwiceAndCanBeReadWhileItChanges()
	{
		var queue = new AsyncPriorityQueue<string>();
		queue.Enqueue("a", 1);
		queue.Enqueue("a", 2);
		// Dequeue removes one of the two copies of a.
		Assert.Equal("a", await queue.Dequeue());
		queue.Enqueue("b", 3);
		// Enumeration lists the highest priority first: b at 3 comes before a.
		Assert.Equal(["b", "a"], queue);

		// Each round adds one item and then removes one, so the queue holds two or three items
		// throughout.
		var busy = Task.Run(async () =>
		{
			for (var i = 0; i < 20000; i++)
			{
				queue.Enqueue("c" + i, i % 3);
				await queue.Dequeue();
			}
		});
		// read while another thread changes it
		while (!busy.IsCompleted)
		{
			Assert.NotEmpty(queue);
			// The total never exceeds three, which bounds the count at priority 2.
			Assert.InRange(queue.GetCountWithPriority(2), 0, 3);
		}
		await busy;
	}

	[Fact]
	public async Task QueuedUploadSurvivesSavingAndLoading()
	{
		var request = new UploadFileDataRequest { file_id = "file-1", fileData = new FormRequestFile { FileName = "file-1", FilePath = "file-1" } };
		request.IsQueued = true;
		request.QueuedTimestamp = 1700000000000;

		// Writing and reading use separate queues, so the loaded request comes only from the JSON.
		var json = new AsyncPriorityQueue<Request>().SingleRequestToJson(request);
		var queue = new AsyncPriorityQueue<Request>();
		queue.SingleRequestFromJson(json);
		var loaded = Assert.IsType<UploadFileDataRequest>(await queue.Dequeue());

		Assert.Equal(request.requestID, loaded.requestID);
		Assert.Equal("uploadFileData", loaded.command);
		// The concrete type, Command and ResponseType are rebuilt from the JSON, along with the
		// queue flags and the file fields.
		Assert.Equal(Datatier.Command.uploadFileData, loaded.Command);
		Assert.Equal(typeof(UploadFileDataResponse), loaded.ResponseType);
		Assert.True(loaded.IsQueued);
		Assert.Equal(1700000000000, loaded.QueuedTimestamp);
		Assert.Equal("file-1", loaded.file_id);
		Assert.Equal("file-1", loaded.fileData.FileName);
	}
}
