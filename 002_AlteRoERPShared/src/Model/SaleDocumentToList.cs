/*
 * Sale document row for lists, with the same fields as PurchaseDocumentToList: number, date,
 * entity id and name, HT and TTC amounts, and a raw document type.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class SaleDocumentToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public string? DocumentNumber { get; set; }
		public DateTime? DocumentDate { get; set; }
		public int? EntityId { get; set; }
		public string? EntityName { get; set; }
		public decimal? AmountHt { get; set; }
		public decimal? AmountTtc { get; set; }
		public short? DocumentType { get; set; } 
	}
}
