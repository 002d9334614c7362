/*
 * Deal row for lists: per-company id, EbpId code, caption, date, predicted costs and sales, and
 * main customer name. DealNearbyResult extends it.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class DealToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public string? EbpId { get; set; }
		public string? Caption { get; set; }
		public DateTime? DealDate { get; set; }
		public decimal? PredictedCosts { get; set; }
		public decimal? PredictedSales { get; set; }
		public string? MainCustomerName { get; set; }
	}
}
