/*
 * Editable payment that can point to an invoice, an avoir or both, with an optional bank account,
 * amount, automatic flag, reference and comment.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class ReglementToEdit
	{
		public int? Id { get; set; }
		public int CompanyId { get; set; }

		public int? FactureId { get; set; }
		public int? AvoirId { get; set; }

		public int? RibId { get; set; } = null;

		/// <summary>
		/// Defaults to the local date when the object is created, with no time of day.
		/// </summary>
		public DateTime DateReglement { get; set; } = DateTime.Today;
		public decimal Montant { get; set; }

		public bool EstAutomatique { get; set; }
		public string? Reference { get; set; }
		public string? Commentaire { get; set; }
	}
}
