/*
 * Holds the shared constants that identify user, file, quality-order, approval, permission and
 * response-action kinds, quality-order statuses and request priorities, plus a two-value Side
 * enum. Every member is a compile-time const, so its value is copied into each referencing
 * assembly at build time, and changing one means rebuilding those assemblies. Some groups use
 * readable words and others use GUID-formatted strings. In both cases string == compares
 * ordinally, so stored or received values must match exactly, including case and spacing.
 */
namespace LansaVo.Datatier.Maindefs {
	/// <summary>
	/// Values are camelCase, so a differently cased value such as "SuperUser" would not equal
	/// superuser under ==.
	/// </summary>
	public static class UserKind {
		public const string	superuser = "superuser";
		public const string	standard = "standard";
		public const string	globalAdmin = "globalAdmin";
		public const string	globalSupport = "globalSupport";
	}

	public static class FileKind {
		public const string orderItemPhoto = "orderItemPhoto";
		public const string signature = "signature";
	}

	/// <summary>
	/// Format names are all lowercase and carry no leading dot, so the value is "pdf" rather than
	/// ".pdf".
	/// </summary>
	public static class FileType {
		public const string jpeg = "jpeg";
		public const string pdf = "pdf";
		public const string png = "png";
		public const string tiff = "tiff";
		public const string unknown = "";
	}

	public static class QualityOrderApprovalKind {
		public const string brokeredTo = "brokeredTo";
		public const string partner = "partner";
		public const string role = "role";
		public const string salesperson = "salesperson";
	}

	public static class QualityOrderKind {
		public const string order = "order";
		public const string partCheck = "partCheck";
		public const string specialProject = "specialProject";
	}

	/// <summary>
	/// Statuses are GUID strings rather than words, so a value carries no readable meaning of its
	/// own and can only be matched against these exact constants.
	/// </summary>
	public static class QualityOrderStatus {
		/// <summary>
		/// The @ prefix lets the keyword new serve as a member name, so callers write
		/// QualityOrderStatus.@new.
		/// </summary>
		public const string @new = "e1ea1108-1f0c-4dea-abcb-7e566b4f26f1";
		public const string waiting = "d29ba885-a468-49b0-a10a-7f853d7d06b7";
		public const string working = "d7cd26b4-eb48-4d5f-9ed5-ff1d6cc40e7f";
		public const string paused = "f1b3d0d6-caf5-4ae8-bb21-a62bca07bb56";
		public const string stalled  = "e5a7e5b9-0932-482b-8f7b-70732ecc3305";
		public const string stalledCustomer  = "4cf74759-46d1-49d6-a91e-0248d6e00a89";
		public const string stopped = "6b5f4de5-acfa-4ba7-b04c-a03fa5daf641";
		public const string complete = "da949223-9a81-44af-9c41-7aaa3740a0ca";
		public const string cancelled = "6e80784a-3149-4752-bf9a-a8ea8fc46bb4";
	}

	/// <summary>
	/// Unlike the camelCase kind groups, these values are capitalised words that may contain
	/// spaces, such as "Not Required", so comparisons must match that exact text.
	/// </summary>
	public static class QualityOrderApprovalStatus {
		public const string approved = "Approved";
		public const string denied = "Denied";
		public const string notRequired = "Not Required";
		public const string overriddenApproval = "Overridden Approval";
		public const string overriddenDenial = "Overridden Denial";
		public const string pending = "Pending";
	}

	/// <summary>
	/// The unnumbered members take the values 0 and 1, so default(Side) is Start.
	/// </summary>
	public enum Side {
		Start,
		End
	}

	/// <summary>
	/// Because they are const strings, these GUIDs can serve directly as case labels in a switch
	/// over a permission ID.
	/// </summary>
	public static class PermissionID {
		public const string hubManagerView = "ad7e2943-6b35-408a-bcb9-7ccee2aeaeb2";
		public const string hubManagerEdit = "0ab1f892-d815-479a-bcb4-4e7e5b05aa53";
		public const string manageSiteGeneral = "f543fb0b-b996-4c46-862e-be591b4cfe1a";
		public const string manageSiteCustomers = "aba37bb7-d89d-4364-b048-f66873d31c77";
		public const string manageSiteDrivers = "ccd273ea-9c3d-4869-9fa6-062042b6dc92";
		public const string manageSiteParts = "d38999b7-5a12-4150-9c36-e326ae663bf4";
		public const string manageSiteQuality = "24cab7f2-b0ee-4283-820f-d69ef769c8c5";
		public const string manageSiteRoles = "74ef0811-d0a6-4b5c-8c8d-4745894e79f3";
		public const string manageSiteShippingCompanies = "0d1bec71-fc44-4991-946b-011ce56190e7";
		public const string manageSiteTrucks = "db086871-fd31-442f-acda-d6990d443bda";
		public const string manageSiteTruckGroups = "7def1c4a-d258-44ff-9964-527449e203d5";
		public const string manageSiteUsers = "6a47f409-6d9d-43d5-a7a9-6717cfceb0d3";
		public const string orderManagerView = "afe683e3-f051-40e3-b87f-b5c673ec8c93";
		public const string orderManagerEdit = "60f2a184-1a0d-49a3-aae4-96dc5f522ea9";
		public const string orderManagerDelete = "7f8c0acc-e73e-43d4-9804-1bbe49e70f48";
		public const string orderManagerCancel = "450c4821-9a33-465e-9984-f57d1302a7b3";
		public const string orderManagerOverride = "33c84a5f-69de-44df-b510-6fe52fd41ebb";
		public const string orderManagerCommissions = "91a53841-41ef-4af3-bcb2-5b7feeac039a";
		public const string orderManagerSearchServerGroup = "b59fdb26-45f7-49b9-b247-903ec0ee6155";
		public const string routingView = "270175ab-49da-4c54-8e6a-f883fc62da6d";
		public const string runnerEdit = "c6af0efe-46f7-4170-aa05-0f84ac421124";
		public const string runnerView = "df0ec8b2-93df-40ca-8a1b-8e30e71a7414";
		public const string statisticsView = "04279001-744d-4d86-a5a6-b77c6bb9953f";
		public const string trackingView = "dcb45d5f-f7bd-4a37-8093-4fae7405c3ed";
		public const string trackingEdit = "354b24d7-487f-4718-9229-114ca2f554a6";
	}

	/// <summary>
	/// Some actions come in a plain form and an AndPause form, such as getApprovalRole and
	/// getApprovalRoleAndPause, and each has its own GUID, so the two never compare equal.
	/// </summary>
	public static class QualityResponseActionKind {
		public const string addNotesPhotos = "4a4000ed-6a32-4ded-9242-a3c2a2fe3d29";
		public const string getApprovalEndCustomer = "8a7b4027-43a9-4794-b991-6539c15d541c";
		public const string getApprovalJobType = "8d9e3502-3e8d-4443-bd31-3cfa7a3a3478";
		public const string getApprovalRole = "6b44eb52-747d-4171-ac9d-d505f8d91827";
		public const string getApprovalRoleAndPause = "45c216e8-2b06-4405-8141-fab05125471d";
		public const string getApprovalSalesYard = "d900ea7a-5497-49e2-8e02-fb72046d8e78";
		public const string getApprovalSalesperson = "df2a0675-6ff2-43df-925d-cc6559bbc728";
		public const string getApprovalSalespersonAndPause = "e3d4798b-4d74-41fa-8c6e-0d333ce7052d";
		public const string notifyEndCustomer = "d2393017-8a90-4208-bff5-85a6732318c7";
		public const string notifyJobType = "0d702ea6-72e3-451e-b58a-29f078124d9c";
		public const string notifySalesYard = "3b295773-85e4-43e2-9718-b5e6825242c4";
		public const string notifySalesperson = "008ba0ed-59c6-4e7b-9163-34c71ac59ee4";
		public const string stop = "2a05e4a3-d81a-4b09-beef-a0d87d9dd72f";
	}

	/// <summary>
	/// Priorities are integers spaced 100 apart, so Low &lt; Medium &lt; High numerically, and a
	/// value such as 150 would still order between Medium and High.
	/// </summary>
	public static class RequestPriority {
		public const int Low = 0;
		public const int Medium = 100;
		public const int High = 200;
	}
}
