/*
 * Editable purchase document line: document and optional deal link, article code stored as a
 * string, description, quantity, HT unit price and position within the document.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class PurchaseDocumentLineToEdit
	{
		public int? Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public int? PurchaseDocumentId { get; set; }
		public int? DealId { get; set; }
		public string? ArticleId { get; set; }
		public string? Description { get; set; }
		public decimal? Quantity { get; set; }
		public decimal? UnitPriceHt { get; set; }
		public int? LineOrder { get; set; }
	}
}
