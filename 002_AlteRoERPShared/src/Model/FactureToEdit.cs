/*
 * Editable invoice or credit document: header, target client and references, bank details, payment
 * terms, totals, links to a contract, deal, export and source sale document, plus lines, TVA recap
 * rows and attachments. The three lists start empty rather than null, so callers can add to them
 * without a null check. Totals are plain stored values. Nothing here recomputes them from Lignes
 * or TableTva, so whatever code fills this object must keep them consistent.
 */
using static AlteRo.ERP.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AlteRo.ERP.Shared.Model
{
	public class FactureToEdit
	{
		public int? Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }

		// --- Entête ---
		public string? NumeroDocument { get; set; }
		public DateTime DateDocument { get; set; }
		public DateTime? DateEcheance { get; set; }

		//--- Cible ---
		public bool IsDownPayment { get; set; } = false; //Acompte
		public int? EntityId { get; set; }
		public string? EntityEntete { get; set; }  // historique du client saisie manuel dans Cible
		public string? ReferenceCommande { get; set; }
		public string? ReferenceContrat { get; set; }
		public string? NumeroBonLivraison { get; set; }
		public string? ReferenceProjet { get; set; }
		public string? Objet { get; set; }
		public string? CommentaireGlobal { get; set; }
		public string? Iban { get; set; }
		public string? Bic { get; set; }
		public string? NomBanque { get; set; }

		// --- Pied de facture ---
		public string? ConditionsReglement { get; set; }
		public short DocumentType { get; set; } = 2; // 2 = Facture, 3 = Avoir
		public string CodeTypeFacture { get; set; } = "380"; // Commercial Invoice
		public string ModePaiement { get; set; } = "30";    // Virement bancaire
		public StatutFacture Statut { get; set; }
		/// <summary>
		/// MontantDejaPaye and NetAPayer both start at 0 and are independent. Unlike FactureToList,
		/// NetAPayer is not derived from TotalTTC here.
		/// </summary>
		public decimal MontantDejaPaye { get; set; } = 0;
		public string? EscompteSiPaiementAnticipe { get; set; }
		public string? PenalitesRetard { get; set; }
		public string? IndemniteRecouvrement { get; set; }

		public string Devise { get; set; } = "EUR";
		/// <summary>
		/// A discount can be stored as an amount or a percentage, with TotalHTAvantRemise beside
		/// them. No rule in this class ties the three together.
		/// </summary>
		public decimal? RemiseGlobaleMontant { get; set; }
		public decimal? RemiseGlobalePrct { get; set; }
		public decimal? TotalHTAvantRemise { get; set; }
		public decimal TotalHT { get; set; }
		public decimal TotalTVA { get; set; }
		public decimal TotalTTC { get; set; }
		public decimal NetAPayer { get; set; } = 0;


		/// <summary>
		/// With null defaults, a new invoice starts with no contract, deal or export link.
		/// </summary>
		public int? ContractId { get; set; } = null;
		public int? DealId { get; set; } = null;

		public int? ExportId { get; set; } = null;

		/// <summary>
		/// Line order comes from the list order and each line's NumeroLigne and LineIndex; this
		/// class does not renumber them.
		/// </summary>
		public List<FactureLigneToEdit> Lignes { get; set; } = new();

		public List<FactureTvaRecapToEdit> TableTva { get; set; } = new();

		public int? SourceSaleDocumentId { get; set; } = null;

		public List<AppFileInfoToList> Attachments { get; set; } = new();

	}
}
