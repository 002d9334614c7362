/*
 * Contract row for lists. It links an optional entity and deal, with their names stored next to
 * their ids, and holds start, end and next invoice dates and a free-text billing periodicity.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class ContractToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }

		public string? EbpId { get; set; }
		public int? EntityId { get; set; }
		public string? EntityName { get; set; }
		public string? Caption { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public DateTime? NextInvoiceDate { get; set; }
		public int? DealId { get; set; }
		public string? DealCaption { get; set; }
		public string? BillingPeriodicity { get; set; }
	}
}
