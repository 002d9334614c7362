/*
 * Payment row for lists: links to an invoice and an avoir, bank account name, amount, automatic
 * flag, reference and comment. It also carries copied invoice and avoir numbers, totals and
 * client, plus English-named aliases and two case flags.
 */
using System;
namespace AlteRo.ERP.Shared.Model
{
	public class ReglementToList
	{
		// --- Identité ---
		public int Id { get; set; }
		public int CompanyId { get; set; }

		// --- Clés de Liaison ---
		public int? FactureId { get; set; }
		public int? AvoirId { get; set; }

		public int? RibId { get; set; } = null;
		public string? RibName { get; set; }

		// --- Données du Règlement ---
		public DateTime DateReglement { get; set; }
		public decimal Montant { get; set; }

		public bool EstAutomatique { get; set; }
		public string? Reference { get; set; }
		public string? Commentaire { get; set; }

		// --- Données dénormalisées de la Facture ---
		public string? FactureNumero { get; set; }
		public decimal? FactureTotalTTC { get; set; }
		public int? FactureEntityId { get; set; }
		public string? FactureEntityName { get; set; }
		public string? AvoirNumero { get; set; }
		public decimal? AvoirTotalTTC { get; set; }

		// --- Propriétés Calculées ---
		public bool IsAutomatic => EstAutomatique;
		public decimal Amount => Montant;
		public string? InvoiceNumber => FactureNumero;
		public string? AvoirNumber => AvoirNumero;
		/// <summary>
		/// The two flags never both hold. Both ids set gives IsSoldeFactureAvecAvoir, FactureId
		/// alone gives IsReglementFacture, and AvoirId alone or neither gives false for both.
		/// </summary>
		public bool IsSoldeFactureAvecAvoir => AvoirId.HasValue && FactureId.HasValue;
		public bool IsReglementFacture => FactureId.HasValue && !AvoirId.HasValue;

		/// <summary>
		/// A stored flag, independent of the ids and case flags above.
		/// </summary>
		public bool IsAcompte { get; set; }
	}
}
