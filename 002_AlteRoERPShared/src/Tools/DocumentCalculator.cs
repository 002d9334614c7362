/*
 * Plain result holders for document totals: per-line amounts before and after discount with VAT,
 * document totals with net amount due, and a VAT breakdown table. No calculation is shown here.
 */
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Tools
{
    public class DocumentLineCalculsResult
    {
        public decimal TauxTVA { get; set; }
        public decimal TotalHTAvantRemise { get; set; }
        /// <summary>
        /// The discount fields are nullable, so "no discount" stays distinct from a zero amount or
        /// a zero percentage.
        /// </summary>
        public decimal? RemiseHTMontant { get; set; }
        public decimal? RemiseHTPrct { get; set; }
        public decimal TotalHT { get; set; }
        public decimal TotalTVA { get; set; }
        public decimal TotalTTC { get; set; }
    }

    public class DocumentTVARecap
    {
        public decimal Taux { get; set; }
        public decimal BaseHT { get; set; }
        public decimal MontantTVA { get; set; } // Total TVA pour ce taux
    }

    public class DocumentCalculsResult
    {
        public decimal TotalHTAvantRemise { get; set; }
        public decimal? RemiseGlobaleMontant { get; set; }
        public decimal? RemiseGlobalePrct { get; set; }
        public decimal TotalHT { get; set; }
        public decimal TotalTVA { get; set; }
        public decimal TotalTTC { get; set; }
        public decimal NetAPayer { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can enumerate it or add to it without a null check.
        /// </summary>
        public List<DocumentTVARecap> TableauTva { get; set; } = new();
    }
}
