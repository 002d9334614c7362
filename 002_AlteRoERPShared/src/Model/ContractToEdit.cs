/*
 * Holds a contract for editing with its entity, address and deal links, period and next invoice
 * date, qualification fields such as annual price and visits per year, and its lines and
 * attachments, both lists starting empty.
 */
using AlteRo.ERP.Shared.Model.Enums;
using System;
using System.Collections.Generic;


namespace AlteRo.ERP.Shared.Model
{
    public class ContractToEdit
    {
        public int? Id { get; set; }
        public int CompanyId { get; set; }
        public Guid? EbpUniqueContractId { get; set; }
        public string? EbpId { get; set; }
        public int? EntityId { get; set; }
        public int? AddressId { get; set; }
        public string? Caption { get; set; }
        /// <summary>
        /// These dates are nullable, so an unset start, end or next invoice date stays null rather
        /// than reading DateTime.MinValue.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? NextInvoiceDate { get; set; }

        // ── Lien commercial / affaire ─────────────────────────────────────────
        public int? DealId { get; set; }

        // ── Champs de qualification ─────────────────────────────────────────
        public string? WarrantyLevel { get; set; }
        public string? ClientType { get; set; }
        public decimal? PuissanceCentrale { get; set; }     // kW
        public decimal? PrixAnnuelHt { get; set; }
        public int? VisitesParAn { get; set; }
        public DateTime? DateEffet { get; set; }
        public DateTime? DateSignature { get; set; }
        public string? VersionContrat { get; set; }
        /// <summary>
        /// Periodicity is free text, not an enum, so any spelling is accepted.
        /// </summary>
        public string? BillingPeriodicity { get; set; }       // "Annuel", "Mensuel", etc.

        public List<ContractLineToEdit> Lines { get; set; } = new();
        public List<AppFileInfoToList> Attachments { get; set; } = new();
    }
}
