/*
 * Editable VAT rate of a company: EBP id, description, rate and accounting code.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class VatToEdit
	{
		public int? Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public string? Description { get; set; }
		public decimal Rate { get; set; }
		public string? CodeComptable { get; set; }
	}
}
