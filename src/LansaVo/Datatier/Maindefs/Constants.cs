/*
 * Fixed lists and a map built from the status and response action kind string constants.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Maindefs {
	public static class Constants {
		/// <summary>
		/// Order statuses from which an order counts as startable, checked by membership.
		/// </summary>
		public static readonly List<string> StartableQualityOrderStatuses = new() {
			QualityOrderStatus.@new,
			QualityOrderStatus.waiting,
			QualityOrderStatus.working,
			QualityOrderStatus.paused,
		};

		// lower index = higher priority; only the kinds that ask for an approval
		public static readonly List<string> QualityResponseActionKindPriority = new() {
			QualityResponseActionKind.getApprovalRoleAndPause,
			QualityResponseActionKind.getApprovalSalespersonAndPause,
			QualityResponseActionKind.getApprovalRole,
			QualityResponseActionKind.getApprovalJobType,
			QualityResponseActionKind.getApprovalSalesperson,
			QualityResponseActionKind.getApprovalEndCustomer,
			QualityResponseActionKind.getApprovalSalesYard,
		};

		/// <summary>
		/// Maps each approval-asking action kind to the approval kind it produces; several share a
		/// target, for example getApprovalRoleAndPause, getApprovalRole and getApprovalJobType all
		/// map to role. Looking up any other kind with the indexer throws KeyNotFoundException.
		/// </summary>
		public static readonly Dictionary<string, string> QualityResponseActionKindToQualityOrderApprovalKindMap = new() {
			{ QualityResponseActionKind.getApprovalRoleAndPause, QualityOrderApprovalKind.role },
			{ QualityResponseActionKind.getApprovalSalespersonAndPause, QualityOrderApprovalKind.salesperson },
			{ QualityResponseActionKind.getApprovalRole, QualityOrderApprovalKind.role },
			{ QualityResponseActionKind.getApprovalJobType, QualityOrderApprovalKind.role },
			{ QualityResponseActionKind.getApprovalSalesperson, QualityOrderApprovalKind.salesperson },
			{ QualityResponseActionKind.getApprovalEndCustomer, QualityOrderApprovalKind.partner },
			{ QualityResponseActionKind.getApprovalSalesYard, QualityOrderApprovalKind.brokeredTo },
		};
	}
}
