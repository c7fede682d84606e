// Stand-in for the app's backend: the server's state, kept in memory and loaded from seed.json.
using Newtonsoft.Json.Linq;

namespace QualityServer
{
	class Fail : Exception
	{
		public readonly ushort Code;

		public Fail(string message, ushort code = 0) : base(message)
		{
			Code = code;
		}
	}

	public class State
	{
		public const string NullID = "99999999-9999-9999-9999-999999999999";
		public const long NullTimestamp = 999999999999999;
		public const string New = "e1ea1108-1f0c-4dea-abcb-7e566b4f26f1";
		public const string Waiting = "d29ba885-a468-49b0-a10a-7f853d7d06b7";
		public const string Working = "d7cd26b4-eb48-4d5f-9ed5-ff1d6cc40e7f";
		public const string Paused = "f1b3d0d6-caf5-4ae8-bb21-a62bca07bb56";
		public const string Stalled = "e5a7e5b9-0932-482b-8f7b-70732ecc3305";
		public const string StalledCustomer = "4cf74759-46d1-49d6-a91e-0248d6e00a89";
		public const string Complete = "da949223-9a81-44af-9c41-7aaa3740a0ca";
		public const string Cancelled = "6e80784a-3149-4752-bf9a-a8ea8fc46bb4";

		public readonly JObject Seed;
		public readonly List<JObject> Workflows = new();
		public readonly Dictionary<string, string> TemplateOf = new();
		public readonly Dictionary<string, string> Sessions = new();
		public readonly Dictionary<string, byte[]> Files = new();
		public readonly HashSet<string> AllocatedFileIDs = new();
		public readonly Dictionary<string, string> UsedParts = new();

		public State(string seedPath)
		{
			Seed = JObject.Parse(File.ReadAllText(seedPath));
			foreach (var su in List("siteUsers"))
			{
				su["siteName"] = S(ByID("sites", S(su, "site_id")), "name");
			}
			foreach (var p in (JObject)Seed["files"])
			{
				Files[p.Key] = Convert.FromBase64String((string)p.Value);
			}
			var orders = new JArray();
			foreach (JObject seedOrder in Seed["qualityOrders"])
			{
				var order = Make("qualityOrder", seedOrder);
				foreach (var key in new[] { "workflow", "at", "jobs", "approvals" })
				{
					order.Remove(key);
				}
				orders.Add(order);
				var at = (int)seedOrder["at"];
				var workflow = BuildWorkflow(order, (string)seedOrder["workflow"], at, seedOrder["jobs"] as JArray);
				var jobs = Jobs(workflow);
				foreach (JObject a in seedOrder["approvals"] ?? new JArray())
				{
					var approval = Make("approval", a);
					var job = jobs[(int)a["job"]];
					approval.Remove("job");
					approval.Remove("questions");
					approval["_id"] = NewID();
					approval["qualityOrder_id"] = order["_id"];
					approval["qualityOrderWorkflowJob_id"] = job["_id"];
					approval["site_id"] = order["site_id"];
					approval["qualityOrderWorkflowJobQuestion_ids"] = new JArray(a["questions"].Select(i => Questions(job)[(int)i]["_id"]));
					((JArray)workflow["qualityOrderApprovals"]).Add(approval);
				}
				if (at >= jobs.Count)
				{
					workflow["isComplete"] = true;
				}
			}
			Seed["qualityOrders"] = orders;
		}

		public static string NewID() => Guid.NewGuid().ToString();

		// the server's clock ahead of the phone's by this much (--clockOffsetMinutes)
		public static long ClockOffset;

		public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ClockOffset;

		public static string S(JToken o, string key) => (string)o?[key] ?? "";

		public static bool IsNull(string id) => string.IsNullOrEmpty(id) || id == NullID;

		public IEnumerable<JObject> List(string name) => Seed[name].Cast<JObject>();

		public JObject ByID(string name, string id) => List(name).FirstOrDefault(i => S(i, "_id") == id);

		public JObject Make(string kind, JObject values)
		{
			var o = (JObject)Seed["defaults"][kind].DeepClone();
			o.Merge(values.DeepClone(), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
			return o;
		}

		public static List<JObject> Jobs(JObject workflow) => workflow["qualityOrderWorkflowJobs"].Cast<JObject>().ToList();

		public static List<JObject> Questions(JObject job) => job["qualityOrderWorkflowJobQuestions"].Cast<JObject>().ToList();

		public JObject WorkflowOf(JObject order) => Workflows.FirstOrDefault(w => S(w, "qualityOrder_id") == S(order, "_id"));

		public JObject UserOf(JObject siteUser) => ByID("users", S(siteUser, "user_id"));

		// A workflow built from the seed's template: jobs before 'at' are complete, the job at 'at' is current.
		public JObject BuildWorkflow(JObject order, string template, int at, JArray overrides)
		{
			var t = Seed["workflows"][template];
			var jobs = new JArray();
			var workflow = new JObject
			{
				["_id"] = NewID(), ["qualityOrder_id"] = order["_id"], ["qualityWorkflowName"] = t["qualityWorkflowName"],
				["isComplete"] = false, ["lastUpdatedTimestamp"] = Now(), ["qualityOrderWorkflowJobs"] = jobs, ["qualityOrderApprovals"] = new JArray()
			};
			var jobIndex = 0;
			foreach (var tj in t["jobs"])
			{
				var o = overrides?.Count > jobIndex ? (JObject)overrides[jobIndex] : new JObject();
				var job = Make("job", new JObject { ["_id"] = NewID(), ["qualityJobKind_id"] = tj["qualityJobKind_id"], ["qualityJobName"] = tj["qualityJobName"],
					["sortOrder"] = jobIndex + 1, ["isComplete"] = jobIndex < at, ["promptPaidPerformance"] = tj["promptPaidPerformance"] ?? false,
					["suggestedCommission"] = tj["suggestedCommission"] ?? 0 });
				var questions = (JArray)job["qualityOrderWorkflowJobQuestions"];
				var picks = o["picks"] as JArray ?? new JArray();
				var questionIndex = 0;
				foreach (var tq in tj["questions"])
				{
					var q = Make("question", new JObject { ["_id"] = NewID(), ["text"] = tq["text"], ["sortOrder"] = questionIndex + 1 });
					if (o["questions"] is JArray oq && oq.Count > questionIndex)
					{
						q.Merge(oq[questionIndex], new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
					}
					var pick = picks.Count > questionIndex ? (int)picks[questionIndex] : jobIndex < at ? 0 : -1;
					var answerIndex = 0;
					foreach (var ta in tq["answers"])
					{
						var actions = new JArray();
						foreach (var action in ta["actions"] ?? new JArray())
						{
							var values = action as JObject ?? new JObject { ["qualityResponseActionKind_id"] = action };
							values["sortOrder"] = actions.Count + 1;
							actions.Add(Make("action", values));
						}
						((JArray)q["qualityOrderWorkflowJobQuestionAnswers"]).Add(Make("answer", new JObject { ["_id"] = NewID(), ["text"] = ta["text"],
							["sortOrder"] = answerIndex + 1, ["isSelected"] = answerIndex == pick, ["QualityOrderWorkflowJobQuestionAnswerActions"] = actions }));
						answerIndex++;
					}
					questions.Add(q);
					questionIndex++;
				}
				foreach (var p in o.Properties().Where(p => p.Name != "picks" && p.Name != "questions"))
				{
					job[p.Name] = p.Value.DeepClone();
				}
				jobs.Add(job);
				jobIndex++;
			}
			Workflows.RemoveAll(w => S(w, "qualityOrder_id") == S(order, "_id"));
			Workflows.Add(workflow);
			TemplateOf[S(order, "_id")] = template;
			SetCurrent(order, at < jobs.Count ? (JObject)jobs[at] : null);
			return workflow;
		}

		public static void SetCurrent(JObject order, JObject job)
		{
			order["currentQualityOrderWorkflowJob_id"] = job == null ? NullID : job["_id"];
			order["currentQualityOrderWorkflowJobName"] = job == null ? "" : job["qualityJobName"];
		}

		public static void Touch(JObject workflow)
		{
			workflow["lastUpdatedTimestamp"] = Math.Max(Now(), (long)workflow["lastUpdatedTimestamp"] + 1);
		}

		// The job or question that holds a set of photos.
		public JObject PhotoSet(string id)
		{
			foreach (var job in Workflows.SelectMany(Jobs))
			{
				if (S(job, "_id") == id) return job;
				var question = Questions(job).FirstOrDefault(q => S(q, "_id") == id);
				if (question != null) return question;
			}
			return null;
		}
	}
}
