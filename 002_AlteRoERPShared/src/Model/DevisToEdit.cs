/*
 * Holds a quote for editing: number, dates and status, three party blocks for contractor,
 * invoicing and delivery, users, texts, payment settings, stored totals, alert data, origin links,
 * and its lines, VAT summary and attachments. The three lists start empty; Lignes holds
 * DevisLigneToEdit rows and TableTva holds DevisTvaRecapToEdit rows.
 */
using static AlteRo.ERP.Shared.Enums;
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
    public class DevisToEdit
    {
        public int? Id { get; set; }
        public int CompanyId { get; set; }
        /// <summary>
        /// Unlike the other models, where EbpId is a string code, here it is a nullable GUID.
        /// </summary>
        public Guid? EbpId { get; set; }

        // ── En-tête document ────────────────────────────────────────────────
        public string? NumeroDevis { get; set; }
        /// <summary>
        /// Not nullable, so an unset quote date reads DateTime.MinValue; Statut likewise takes the
        /// enum's zero value until set.
        /// </summary>
        public DateTime DateDevis { get; set; }
        public DateTime? DateValidite { get; set; }
        public StatutDevis Statut { get; set; }
        public DateTime? StatutDate { get; set; }

        // ── Contractant ─────────────────────────────────────────────────────
        public int? EntityId_Contractant { get; set; }
        /// <summary>
        /// Each party block keeps a header text of its own beside the entity and address ids.
        /// </summary>
        public string? EntityEntete_Contractant { get; set; }
        public int? AddressId_Contractant { get; set; }

        // ── Facture ─────────────────────────────────────────────────────────
        public int? EntityId_Facture { get; set; }
        public string? EntityEntete_Facture { get; set; }
        public int? AddressId_Facture { get; set; }

        // ── Livraison ───────────────────────────────────────────────────────
        public int? EntityId_Livraison { get; set; }
        public string? EntityEntete_Livraison { get; set; }
        public int? AddressId_Livraison { get; set; }

        // ── Métier / Commercial ─────────────────────────────────────────────
        public int? UserId { get; set; }
        public int? SellerUserId { get; set; }

        // ── Texte & Notes ───────────────────────────────────────────────────
        public string? Objet { get; set; }
        public string? NotePublique { get; set; }
        public string? NotePrivee { get; set; }
        public string? CommentaireProduction { get; set; }

        // ── Conditions de règlement ─────────────────────────────────────────
        public int? PaymentModeId { get; set; }
        public int? RibId { get; set; }

        // ── Totaux (calculés, conservés en cache) ───────────────────────────
        public decimal TotalHT { get; set; }
        /// <summary>
        /// Totals are stored values; this class does not derive them from Lignes, so whoever edits
        /// lines must also set them.
        /// </summary>
        public decimal TotalTVA { get; set; }
        public decimal TotalTTC { get; set; }

        // ── Alertes ─────────────────────────────────────────────────────────
        public DateTime? DateAlerte { get; set; }
        /// <summary>
        /// Alert status is a nullable short, not an enum.
        /// </summary>
        public short? StatutAlerte { get; set; }

        // ── Provenance ──────────────────────────────────────────────────────
        public int? SourceSaleDocumentId { get; set; }
        public int? DealId { get; set; }

        public List<DevisLigneToEdit> Lignes { get; set; } = new();
        public List<DevisTvaRecapToEdit> TableTva { get; set; } = new();
        public List<AppFileInfoToList> Attachments { get; set; } = new();

        /// <summary>
        /// ID du AppFileInfo du PDF original signé généré lors de la création (devis issu d'une relation commerciale).
        /// </summary>
        public int? OriginalAppFileId { get; set; }
    }
}
