/*
 * Invoice or credit row for lists: client fields, totals, payment summary, status, links, a
 * private note and dunning info. The outstanding amount, credit flag and note flag are derived.
 */
using System;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Shared.Model
{
	public class FactureToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public string? NumeroDocument { get; set; }
		public DateTime DateDocument { get; set; }
		public DateTime? DateEcheance { get; set; }

		// --- Client ---
		public int? EntityId { get; set; }
		public string? EntityName { get; set; }
		public string? EntityCode { get; set; }
		public string? EntityCity { get; set; }

		// --- Financier ---
		public decimal TotalHT { get; set; }
		public decimal TotalTTC { get; set; }
		public decimal? Reglement_MontantTotal { get; set; }
		public DateTime? Reglement_LastDate { get; set; }
		/// <summary>
		/// TotalTTC minus the paid total, with null payments counted as 0. Example: 1200 TTC and
		/// 500 paid gives 700. It goes negative when payments exceed the total.
		/// </summary>
		public decimal NetAPayer => TotalTTC - (Reglement_MontantTotal ?? 0);

		public short DocumentType { get; set; } // 2 = Facture, 3 = Avoir

		// --- Statut ---
		public StatutFacture Statut { get; set; }

		public int? DealId { get; set; }

		public int? ExportId { get; set; }

		public int? RibId { get; set; }

		public bool IsEbpArchive { get; set; }

		public bool IsDownPayment { get; set; } = false; //Acompte
		/// <summary>
		/// True only for DocumentType 3. IsDownPayment is a separate flag, so a down-payment
		/// invoice with type 2 is not a credit.
		/// </summary>
		public bool IsCredit => DocumentType == 3;

		// --- Référence Devis ---
		public string? QuotationNumber { get; set; }

		public string? PrivateNote { get; set; }

		/// <summary>
		/// True only when PrivateNote has non-whitespace text.
		/// </summary>
		public bool HasPrivateNote => !string.IsNullOrWhiteSpace(PrivateNote);

		public DateTime? LastRegulationDate { get; set; }

		// --- Relance ---
		public string? LastDunningInfo { get; set; } // Ex: "01/01/2024 - Niv. 1 - Lettre simple"
		public int? DunningLevelToApply { get; set; } // Le niveau à appliquer (ex: "Envoyer Relance Niv. 2")
		public string? DunningTitleToApply { get; set; } // Le titre associé
	}
}
