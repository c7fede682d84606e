// Stand-in for the app's backend: the cut sheet, work order and quality order documents (one-page PDFs built from the order's data).
using System.Text;
using Newtonsoft.Json.Linq;
using static QualityServer.State;

namespace QualityServer
{
	static class Documents
	{
		static readonly Dictionary<string, string> StatusNames = new()
		{
			[New] = "New", [Waiting] = "Waiting", [Working] = "Working", [Paused] = "Paused", [Stalled] = "Pending Approval",
			[StalledCustomer] = "Pending Fee Approval", [Complete] = "Complete", [Cancelled] = "Cancelled"
		};

		public static IResult CutSheet(State s, string id)
		{
			var order = s.List("qualityOrders").FirstOrDefault(o => S(o, "cutSheetPDF_id") == id);
			if (order == null) return Results.NotFound();
			if ((bool)order["cutSheetIsImage"]) return s.Files.TryGetValue(id, out var bytes) ? Results.File(bytes, "image/jpeg") : Results.NotFound();
			return Pdf($"Cut Sheet - Order {S(order, "number")}", Part(s, order).Concat(new[]
			{
				$"Inventory part notes: {S(order, "inventoryPartNotes")}", $"Internal notes: {S(order, "internalInventoryPartNotes")}"
			}));
		}

		public static IResult WorkOrder(State s, string id)
		{
			var order = s.List("qualityOrders").FirstOrDefault(o => S(o, "workOrderPDF_id") == id);
			if (order == null) return Results.NotFound();
			return Pdf($"Work Order {S(order, "workOrderNumber")}", new[]
			{
				$"Order: {S(order, "number")}    Site: {S(s.ByID("sites", S(order, "site_id")), "name")}",
				$"Part: {Description(s, order)}    Quantity: {order["quantity"]}", $"Ship via: {S(order, "siteShipViaName")}",
				$"Expected: {S(order, "expectedDate")} {S(order, "expectedTime")}", $"Work order notes: {S(order, "workOrderNotes")}",
				$"Work order notes 2: {S(order, "workOrderNotes2")}", $"Line item notes: {S(order, "lineItemNotes")}"
			});
		}

		public static IResult QualityOrder(State s, string id)
		{
			var order = s.ByID("qualityOrders", id);
			if (order == null) return Results.NotFound();
			var lines = new List<string>
			{
				$"Kind: {S(order, "kind")}    Status: {StatusNames.GetValueOrDefault(S(order, "status_id"), "")}",
				$"Site: {S(s.ByID("sites", S(order, "site_id")), "name")}    Work order: {S(order, "workOrderNumber")}"
			};
			lines.AddRange(Part(s, order));
			lines.Add($"Created: {S(order, "createdDate")} {S(order, "createdTime")}    Process by: {S(order, "processByDate")} {S(order, "processByTime")}");
			lines.Add($"Notes: {S(order, "notes")}");
			var workflow = s.WorkflowOf(order);
			if (workflow != null)
			{
				lines.Add($"Workflow: {S(workflow, "qualityWorkflowName")}");
				foreach (var job in Jobs(workflow).OrderBy(j => (int)j["sortOrder"]))
				{
					var state = (bool)job["isComplete"] ? $"complete ({S(job, "lastUpdatedSiteUserName")})" : S(job, "_id") == S(order, "currentQualityOrderWorkflowJob_id") ? "current" : "to do";
					lines.Add($"{job["sortOrder"]}. {S(job, "qualityJobName")} - {state}");
					foreach (var q in Questions(job))
					{
						var answer = q["qualityOrderWorkflowJobQuestionAnswers"].FirstOrDefault(a => (bool)a["isSelected"]);
						lines.Add($"    {S(q, "text")} {(answer == null ? "-" : S(answer, "text"))}");
					}
				}
			}
			return Pdf($"Quality Order {S(order, "number")}", lines);
		}

		static string Description(State s, JObject order) =>
			string.Join(" ", new[] { S(order, "partYear"), S(order, "partModel"), S(s.ByID("products", S(order, "product_id")), "name") }.Where(i => i != ""));

		static IEnumerable<string> Part(State s, JObject order) => new[]
		{
			$"Part: {Description(s, order)}    Quantity: {order["quantity"]}",
			$"Inventory #: {S(order, "inventoryNumber")}    Grade: {S(order, "partGrade")}    Interchange: {S(order, "interchangeCode")}",
			$"Stock #: {S(order, "partStockNumber")}    Tag #: {S(order, "partTagNumber")}    Location: {S(order, "location")}"
		};

		static IResult Pdf(string title, IEnumerable<string> lines)
		{
			var text = new StringBuilder($"BT /F1 16 Tf 50 750 Td ({Escape(title)}) Tj /F1 10 Tf 14 TL T* T*");
			foreach (var line in lines.SelectMany(Wrap).Take(48))
			{
				text.Append($" ({Escape(line)}) Tj T*");
			}
			text.Append(" ET");
			var objects = new[]
			{
				"<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>", $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
			};
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (var i = 0; i < objects.Length; i++)
			{
				offsets.Add(pdf.Length);
				pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
			}
			var xref = pdf.Length;
			pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
			offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
			pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
			return Results.File(Encoding.ASCII.GetBytes(pdf.ToString()), "application/pdf");
		}

		static IEnumerable<string> Wrap(string line)
		{
			for (; line.Length > 95; line = "    " + line[95..])
			{
				yield return line[..95];
			}
			yield return line;
		}

		static string Escape(string text) =>
			new string(text.Select(c => c < 32 || c > 126 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
	}
}
