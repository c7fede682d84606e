// Stand-in for the app's backend: what each `command` of POST /request does.
using Newtonsoft.Json.Linq;
using static QualityServer.State;

namespace QualityServer
{
	static class Commands
	{
		const long ClockTolerance = 5 * 60 * 1000;
		// getApprovalRoleAndPause, getApprovalSalespersonAndPause
		static readonly string[] PauseKinds = { "45c216e8-2b06-4405-8141-fab05125471d", "e3d4798b-4d74-41fa-8c6e-0d333ce7052d" };

		public static JObject Run(State s, JObject req, Dictionary<string, byte[]> files)
		{
			var command = S(req, "command");
			if (command == "signIn") return SignIn(s, req);
			if (command == "getSystemSettings") return new JObject { ["systemSettings"] = s.Seed["systemSettings"] };
			if (!s.Sessions.TryGetValue(S(req, "sessionToken"), out var userID)) throw new Fail("Your session has expired. Please log in again.");
			var user = s.ByID("users", userID);
			switch (command)
			{
				case "getQualityOrdersForSiteUser": return QualityOrdersForSiteUser(s, MySiteUser(s, user, S(req, "siteUser_id")));
				case "getQualityOrder": return new JObject { ["qualityOrder"] = s.ByID("qualityOrders", S(req, "qualityOrder_id")) };
				case "getQualityOrderWorkflow": return new JObject { ["qualityOrderWorkflow"] = s.Workflows.FirstOrDefault(w => S(w, "qualityOrder_id") == S(req, "qualityOrder_id")) };
				case "startQualityOrderWorkflowJob": return Start(s, req, MySiteUser(s, user, S(req, "siteUser_id")));
				case "cancelQualityOrderWorkflowJob": return Cancel(s, req, user);
				case "submitQualityOrderWorkflowJob": return Submit(s, req, user, MySiteUser(s, user, S(req, "siteUser_id")));
				case "deleteQualityOrderWorkflowJobPhotos": return DeletePhotos(s, S(req, "qualityOrderWorkflowJob_id"), req, true);
				case "deleteQualityOrderWorkflowJobQuestionPhotos": return DeletePhotos(s, S(req, "qualityOrderWorkflowJobQuestion_id"), req, false);
				case "uploadFileData": return UploadFileData(s, req, files);
				case "uploadQualityOrderWorkflowJobPhoto": return UploadPhoto(s, S(req, "qualityOrderWorkflowJob_id"), files, "qualityOrderWorkflowJobPhotoData");
				case "uploadQualityOrderWorkflowJobQuestionPhoto": return UploadPhoto(s, S(req, "qualityOrderWorkflowJobQuestion_id"), files, "qualityOrderWorkflowJobQuestionPhotoData");
				case "updateQualityOrder":
					return new JObject { ["qualityOrder"] = Update(s.ByID("qualityOrders", S(req, "qualityOrder_id")), req) };
				case "updateQualityOrderWorkflowJob":
					var jobID = S(req, "qualityOrderWorkflowJob_id");
					return new JObject { ["qualityOrderWorkflowJob"] = Update(s.Workflows.SelectMany(Jobs).FirstOrDefault(j => S(j, "_id") == jobID), req) };
				case "getAlternatePartsForWorkOrder":
					return new JObject { ["alternateParts"] = new JArray(s.List("alternateParts").Where(p => S(p, "site_id") == S(req, "site_id")
						&& S(p, "workOrderNumber") == S(req, "workOrderNumber") && !s.UsedParts.ContainsKey(S(p, "_id")))) };
				case "useAlternatePartForQualityOrder": return UseAlternatePart(s, req, user);
				case "getQualityPartStatusesForMobile": return ForSites(s, req, "qualityPartStatuses");
				case "getQualityDropLocationsForMobile": return ForSites(s, req, "qualityDropLocations");
				case "getQualityAlternatePartReasonsForMobile": return ForSites(s, req, "qualityAlternatePartReasons");
				case "getRunnerProductReferences": return new JObject { ["references"] = s.Seed["products"] };
			}
			throw new Fail($"Unknown command '{command}'.");
		}

		static JObject SignIn(State s, JObject req)
		{
			var user = s.List("users").FirstOrDefault(u => string.Equals(S(u, "email"), S(req, "email").Trim(), StringComparison.OrdinalIgnoreCase));
			if (user == null || S(user, "password") != S(req, "password")) throw new Fail("Incorrect email or password.");
			if (Math.Abs(Now() - ((long?)req["timestamp"] ?? 0)) > ClockTolerance)
			{
				throw new Fail("Your device's date and time differ from the server's by more than five minutes.", 2);
			}
			var token = Guid.NewGuid().ToString("N");
			s.Sessions[token] = S(user, "_id");
			var siteUsers = s.List("siteUsers").Where(su => S(su, "user_id") == S(user, "_id")).ToList();
			return new JObject
			{
				["sessionToken"] = token,
				["user"] = new JObject { ["_id"] = user["_id"], ["name"] = user["name"], ["email"] = user["email"] },
				["site_ids"] = new JArray(siteUsers.Select(su => S(su, "site_id")).Distinct()),
				["siteUsers"] = new JArray(siteUsers),
				["permissions"] = new JArray(s.List("permissions").Where(p => siteUsers.Any(su => S(su, "_id") == S(p, "siteUser_id"))))
			};
		}

		static JObject MySiteUser(State s, JObject user, string siteUserID)
		{
			var siteUser = s.ByID("siteUsers", siteUserID);
			if (siteUser == null || S(siteUser, "user_id") != S(user, "_id")) throw new Fail("Unknown site user.");
			return siteUser;
		}

		static bool HasJobKind(JObject siteUser, JObject job) => siteUser["qualityJobKindIDs"].Any(k => (string)k == S(job, "qualityJobKind_id"));

		static JObject CurrentJob(State s, JObject order) =>
			s.WorkflowOf(order) is JObject w ? Jobs(w).FirstOrDefault(j => S(j, "_id") == S(order, "currentQualityOrderWorkflowJob_id")) : null;

		static JObject QualityOrdersForSiteUser(State s, JObject siteUser)
		{
			var orders = s.List("qualityOrders").Where(o => S(o, "site_id") == S(siteUser, "site_id") && (S(o, "ownerUser_id") == S(siteUser, "_id")
				|| S(o, "status_id") != Complete && S(o, "status_id") != Cancelled && CurrentJob(s, o) is JObject job && HasJobKind(siteUser, job)));
			return new JObject { ["qualityOrders"] = new JArray(orders) };
		}

		static (JObject, JObject) OrderAndWorkflow(State s, JObject req)
		{
			var order = s.ByID("qualityOrders", S(req, "qualityOrder_id"));
			var workflow = order == null ? null : s.WorkflowOf(order);
			if (workflow == null) throw new Fail("The requested Order no longer exists.");
			return (order, workflow);
		}

		static string HolderName(State s, JObject order) => S(s.UserOf(s.ByID("siteUsers", S(order, "ownerUser_id"))), "name");

		static JObject Start(State s, JObject req, JObject siteUser)
		{
			var (order, workflow) = OrderAndWorkflow(s, req);
			var job = CurrentJob(s, order);
			var status = S(order, "status_id");
			if (S(order, "site_id") != S(siteUser, "site_id")) throw new Fail("This Order belongs to another site.");
			if (job == null || S(job, "_id") != S(req, "qualityOrderWorkflowJob_id")) throw new Fail("This job is no longer the current job of the Order.");
			if (!HasJobKind(siteUser, job)) throw new Fail($"You can't work on {S(job, "qualityJobName")} jobs.");
			if (status == Stalled || status == StalledCustomer) throw new Fail("This Order is currently pending approval.");
			if (status == Working && S(order, "ownerUser_id") != S(siteUser, "_id")) throw new Fail($"This job is being worked on by {HolderName(s, order)}.");
			if (status != New && status != Waiting && status != Paused && status != Working) throw new Fail("The requested Order is no longer startable.");
			order["ownerUser_id"] = siteUser["_id"];
			order["status_id"] = Working;
			return new JObject { ["qualityOrder"] = order, ["qualityOrderWorkflow"] = workflow };
		}

		// Status of an order whose current job nobody holds.
		static string RestingStatus(State s, JObject order, JObject workflow)
		{
			var job = CurrentJob(s, order);
			if (job == null) return S(order, "status_id");
			if ((long)job["lastUpdatedTimestamp"] != NullTimestamp) return Paused;
			return Jobs(workflow).Any(j => (bool)j["isComplete"]) ? Waiting : New;
		}

		static JObject Cancel(State s, JObject req, JObject user)
		{
			var (order, workflow) = OrderAndWorkflow(s, req);
			if (!IsNull(S(order, "ownerUser_id")) && S(s.ByID("siteUsers", S(order, "ownerUser_id")), "user_id") != S(user, "_id"))
			{
				throw new Fail($"This job is being worked on by {HolderName(s, order)}.");
			}
			order["ownerUser_id"] = NullID;
			if (S(order, "status_id") == Working) order["status_id"] = RestingStatus(s, order, workflow);
			return new JObject();
		}

		static JObject Submit(State s, JObject req, JObject user, JObject siteUser)
		{
			var (order, workflow) = OrderAndWorkflow(s, req);
			var sent = req["qualityOrderWorkflowJob"] as JObject ?? new JObject();
			var job = Jobs(workflow).FirstOrDefault(j => S(j, "_id") == S(sent, "_id"));
			if (job == null || S(job, "_id") != S(order, "currentQualityOrderWorkflowJob_id") || S(order, "ownerUser_id") != S(siteUser, "_id"))
			{
				throw new Fail("You are not working on this job.");
			}
			if ((long?)req["qualityOrderWorkflowLastUpdatedTimestamp"] != (long)workflow["lastUpdatedTimestamp"])
			{
				throw new Fail("This workflow was changed by someone else. Please open the Order again.");
			}
			foreach (var key in new[] { "notes", "requestedCommission", "commissionNotes" })
			{
				if (sent[key] != null) job[key] = sent[key];
			}
			foreach (var sq in sent["qualityOrderWorkflowJobQuestions"] ?? new JArray())
			{
				var question = Questions(job).FirstOrDefault(q => S(q, "_id") == S(sq, "_id"));
				if (question == null) continue;
				question["notes"] = S(sq, "notes");
				question["notifySales"] = (bool?)sq["notifySales"] ?? false;
				foreach (var sa in sq["qualityOrderWorkflowJobQuestionAnswers"] ?? new JArray())
				{
					var answer = question["qualityOrderWorkflowJobQuestionAnswers"].FirstOrDefault(a => S(a, "_id") == S(sa, "_id"));
					if (answer != null) answer["isSelected"] = (bool?)sa["isSelected"] ?? false;
				}
			}
			var approvals = (JArray)workflow["qualityOrderApprovals"];
			foreach (JObject a in req["qualityOrderApprovals"] ?? new JArray())
			{
				if (!IsNull(S(a, "_id"))) continue;
				var approval = s.Make("approval", new JObject());
				foreach (var key in new[] { "kind", "qualityOrderWorkflowJob_id", "qualityOrderWorkflowJobQuestion_ids", "site_id", "timestamp", "role_id", "message" })
				{
					if (a[key] != null && a[key].Type != JTokenType.Null) approval[key] = a[key];
				}
				approval["_id"] = NewID();
				approval["qualityOrder_id"] = order["_id"];
				approval["status"] = "Pending";
				approvals.Add(approval);
			}
			var allocated = new JObject();
			foreach (var p in req["fileCountsToAllocateForPhotosMap"] as JObject ?? new JObject())
			{
				var set = p.Key == S(job, "_id") ? job : Questions(job).FirstOrDefault(q => S(q, "_id") == p.Key) ?? throw new Fail("Unknown photo set.");
				var ids = Enumerable.Range(0, (int)p.Value).Select(_ => NewID()).ToList();
				ids.ForEach(id => { s.AllocatedFileIDs.Add(id); ((JArray)set["photoFile_ids"]).Add(id); });
				allocated[p.Key] = new JArray(ids);
			}
			job["lastUpdatedTimestamp"] = Now();
			job["lastUpdatedSiteUserName"] = user["name"];
			order["ownerUser_id"] = NullID;
			if ((bool?)sent["isComplete"] == true)
			{
				job["isComplete"] = true;
				var next = Jobs(workflow).Where(j => (int)j["sortOrder"] > (int)job["sortOrder"]).OrderBy(j => (int)j["sortOrder"]).FirstOrDefault();
				SetCurrent(order, next);
				order["status_id"] = next == null ? Complete : Waiting;
				workflow["isComplete"] = next == null;
			}
			else
			{
				// an approval asked for by an "...AndPause" answer holds the order until it is given; others wait on the paused job
				var held = approvals.Where(a => S(a, "qualityOrder_id") == S(order, "_id") && S(a, "status") == "Pending").SelectMany(a => a["qualityOrderWorkflowJobQuestion_ids"])
					.Any(id => Questions(job).Any(q => S(q, "_id") == (string)id && q["qualityOrderWorkflowJobQuestionAnswers"].Any(answer => (bool)answer["isSelected"]
						&& answer["QualityOrderWorkflowJobQuestionAnswerActions"].Any(action => PauseKinds.Contains(S(action, "qualityResponseActionKind_id"))))));
				order["status_id"] = held ? Stalled : Paused;
			}
			Touch(workflow);
			return new JObject { ["qualityOrder"] = order, ["qualityOrderWorkflow"] = workflow, ["allocatedFileIDsMap"] = allocated };
		}

		static JObject DeletePhotos(State s, string setID, JObject req, bool ofJob)
		{
			var set = s.PhotoSet(setID);
			if (set == null || set.ContainsKey("qualityOrderWorkflowJobQuestions") != ofJob) throw new Fail("The photo set doesn't exist.");
			foreach (var id in (req["photoFile_ids"] ?? new JArray()).Select(i => (string)i))
			{
				set["photoFile_ids"].Where(i => (string)i == id).ToList().ForEach(i => i.Remove());
				s.Files.Remove(id);
			}
			return new JObject { ["notifications"] = new JArray() };
		}

		static JObject UploadFileData(State s, JObject req, Dictionary<string, byte[]> files)
		{
			var id = S(req, "file_id");
			if (files == null || !files.TryGetValue("fileData", out var bytes) || bytes.Length == 0 || !s.AllocatedFileIDs.Contains(id)) throw new Fail("Invalid file");
			s.Files[id] = bytes;
			return new JObject();
		}

		static JObject UploadPhoto(State s, string setID, Dictionary<string, byte[]> files, string part)
		{
			var set = s.PhotoSet(setID) ?? throw new Fail("The photo set doesn't exist.");
			if (files == null || !files.TryGetValue(part, out var bytes) || bytes.Length == 0) throw new Fail("Invalid file");
			var id = NewID();
			s.AllocatedFileIDs.Add(id);
			s.Files[id] = bytes;
			((JArray)set["photoFile_ids"]).Add(id);
			return new JObject();
		}

		static JObject Update(JObject entity, JObject req)
		{
			if (entity == null) throw new Fail("The requested record no longer exists.");
			foreach (var f in req["fields"] ?? new JArray())
			{
				var name = (string)f["fieldName"];
				if (name == null || name == "_id" || entity[name] == null) throw new Fail($"Unknown field '{name}'.");
				entity[name] = f["newValue"]?.DeepClone() ?? JValue.CreateNull();
			}
			return entity;
		}

		static JObject ForSites(State s, JObject req, string name)
		{
			var siteIDs = (req["site_ids"] ?? new JArray()).Select(i => (string)i).ToList();
			return new JObject { [name] = new JArray(s.List(name).Where(i => siteIDs.Contains(S(i, "site_id")))) };
		}

		static JObject UseAlternatePart(State s, JObject req, JObject user)
		{
			var (order, workflow) = OrderAndWorkflow(s, req);
			var part = s.ByID("alternateParts", S(req, "alternatePart_id"));
			var siteUser = MySiteUser(s, user, S(req, "siteUser_id"));
			JObject Refused(string message)
			{
				var copy = (JObject)order.DeepClone();
				copy["exceptionMessage"] = message;
				return new JObject { ["qualityOrder"] = copy };
			}
			if (part == null || s.UsedParts.ContainsKey(S(part, "_id"))) return Refused("The alternate part is no longer available.");
			if (S(part, "hold") != "") return Refused($"Alternate part {S(part, "inventoryNumber")} is on hold: {S(part, "hold")}.");
			if (S(part, "partGrade") != S(order, "partGrade"))
			{
				var reason = $"{S(s.ByID("qualityAlternatePartReasons", S(req, "qualityAlternatePartReason_id")), "name")} {S(req, "reason")}".Trim();
				var job = CurrentJob(s, order) ?? Jobs(workflow).Last();
				((JArray)workflow["qualityOrderApprovals"]).Add(s.Make("approval", new JObject
				{
					["_id"] = NewID(), ["qualityOrder_id"] = order["_id"], ["qualityOrderWorkflowJob_id"] = job["_id"], ["site_id"] = order["site_id"],
					["kind"] = "salesperson", ["timestamp"] = Now(),
					["message"] = $"Use alternate part {S(part, "inventoryNumber")} (grade {S(part, "partGrade")}) instead of {S(order, "inventoryNumber")} (grade {S(order, "partGrade")}). {reason}".Trim()
				}));
				order["ownerUser_id"] = NullID;
				order["status_id"] = Stalled;
				Touch(workflow);
				return new JObject { ["qualityOrder"] = null };
			}
			s.UsedParts[S(part, "_id")] = S(order, "_id");
			foreach (var (to, from) in new[] { ("inventoryNumber", "inventoryNumber"), ("partGrade", "partGrade"), ("location", "location"),
				("partStockNumber", "stockNumber"), ("partTagNumber", "tagNumber"), ("qualityPartStatus_id", "qualityPartStatus_id"),
				("inventoryPartNotes", "inventoryPartNotes"), ("internalInventoryPartNotes", "internalInventoryPartNotes") })
			{
				order[to] = S(part, from);
			}
			s.BuildWorkflow(order, s.TemplateOf[S(order, "_id")], 0, null);
			order["ownerUser_id"] = siteUser["_id"];
			order["status_id"] = Working;
			return new JObject { ["qualityOrder"] = order };
		}
	}
}
