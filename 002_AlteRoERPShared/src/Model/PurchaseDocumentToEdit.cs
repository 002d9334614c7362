/*
 * Editable purchase document: number, date, entity, HT and TTC amounts and a raw short document
 * type, plus its lines and attachments. Both lists start empty, and the amounts are stored values,
 * not summed from the lines here.
 */
using AlteRo.ERP.Shared.Model.Enums;
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
	public class PurchaseDocumentToEdit
	{
		public int? Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public string? DocumentNumber { get; set; }
		public DateTime? DocumentDate { get; set; }
		public int? EntityId { get; set; }
		public decimal? AmountHt { get; set; }
		public decimal? AmountTtc { get; set; }
		public short? DocumentType { get; set; } 
		public List<PurchaseDocumentLineToEdit> Lines { get; set; } = new();
		public List<AppFileInfoToList> Attachments { get; set; } = new();
	}
}
