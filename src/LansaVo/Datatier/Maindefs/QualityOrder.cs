/*
 * Holds a quality order's data: ID references default to NullID, text, notes and date or time
 * fields to empty strings, and counts and flags to zero and false, so a fresh instance has no null
 * fields.
 */
namespace LansaVo.Datatier.Maindefs {
	public class QualityOrder {
		public string _id = Maindefs.NullID;
		public string site_id = Maindefs.NullID;
		public string status_id = Maindefs.NullID;
		public string ownerUser_id = Maindefs.NullID;
		/// <summary>
		/// The current job's ID and name are held side by side; nothing here keeps them in step.
		/// </summary>
		public string currentQualityOrderWorkflowJob_id = Maindefs.NullID;
		public string qualityDropLocation_id = Maindefs.NullID;
		public string qualityPartStatus_id = Maindefs.NullID;
		public string product_id = Maindefs.NullID;
		public string cutSheetPDF_id = Maindefs.NullID;
		public string workOrderPDF_id = Maindefs.NullID;

		public string kind = "";
		public string number = "";
		public string barcode = "";
		public string currentQualityOrderWorkflowJobName = "";
		public string workOrderNumber = "";
		public string exceptionMessage = "";
		public string brokeredFromQualityOrderNumber = "";
		public string interchangeCode = "";
		public string inventoryNumber = "";
		public string partGrade = "";
		public string partModel = "";
		public string partYear = "";
		public string partStockNumber = "";
		public string partTagNumber = "";
		public string location = "";
		public string siteShipViaName = "";

		public string notes = "";
		public string workOrderNotes = "";
		public string workOrderNotes2 = "";
		public string lineItemNotes = "";
		public string inventoryPartNotes = "";
		public string internalInventoryPartNotes = "";

		/// <summary>
		/// Dates and times are separate strings, unlike the long timestamps in the workflow types,
		/// and no format is enforced here.
		/// </summary>
		public string createdDate = "";
		public string createdTime = "";
		public string expectedDate = "";
		public string expectedTime = "";
		public string processByDate = "";
		public string processByTime = "";

		public long quantity;
		public long customerRanking;

		public bool isPriority;
		public bool isInternalTransferFrom;
		/// <summary>
		/// Requiring shipping approval and having it are separate flags; either can be set without
		/// the other.
		/// </summary>
		public bool isShippingApprovalRequired;
		public bool isShippingApproved;
		public bool cutSheetIsImage;
	}
}
