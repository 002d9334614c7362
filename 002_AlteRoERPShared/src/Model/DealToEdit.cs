using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
    /// <summary>
    /// Deal (business opportunity) with three separate address links, each of which may be null.
    /// </summary>
    public class DealToEdit
    {
        public int? Id { get; set; }
        public int CompanyId { get; set; }
        public string? EbpId { get; set; }
        public string? Caption { get; set; }
        public DateTime? DealDate { get; set; }
        public decimal? PredictedCosts { get; set; }
        public decimal? PredictedSales { get; set; }

        // FK vers l'adresse de chantier (AddressId_Chantier)
        public int? AddressId_Chantier { get; set; }
        // FK vers l'adresse de facturation (AddressId_Facturation)
        public int? AddressId_Facturation { get; set; }
        // FK vers l'adresse du donneur d'ordre (AddressId_DonneurOrdre)
        public int? AddressId_DonneurOrdre { get; set; }

        /// <summary>
        /// Both lists start empty, never null.
        /// </summary>
        public List<DealActorToList> Actors { get; set; } = new List<DealActorToList>();
        public List<AppFileInfoToList> Attachments { get; set; } = new List<AppFileInfoToList>();
    }
}
