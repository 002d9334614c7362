/*
 * VAT rate row for lists, with the same fields as VatToEdit but a required Id.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class VatToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public string? Description { get; set; }
		public decimal Rate { get; set; }
		public string? CodeComptable { get; set; }
	}
}
