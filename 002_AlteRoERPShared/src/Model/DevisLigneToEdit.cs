/*
 * Holds one quote line: its place and layout in the document, the article code and descriptions,
 * quantity, price, discount, tax rate and amounts, and option flags.
 */
namespace AlteRo.ERP.Shared.Model
{
    public class DevisLigneToEdit
    {
        public int? Id { get; set; }
        public int? DevisId { get; set; }
        public int? ArticleId { get; set; }

        // ── Mise en forme ────────────────────────────────────────────────────
        public int LineIndex { get; set; }
        public int LineLevel { get; set; }
        public string? LineLevelText { get; set; }
        public bool IsTitle { get; set; }
        public int NbLineBreakBefore { get; set; }
        public int NbLineBreakAfter { get; set; }

        // ── Article ──────────────────────────────────────────────────────────
        public string? Code { get; set; }          // Denormalized (ArticleGesComId)
        public string? Descom { get; set; }
        public string? DescomClear { get; set; }
        /// <summary>
        /// The unit label starts as U rather than null.
        /// </summary>
        public string Unite { get; set; } = "U";

        // ── Quantitatif & Financier ──────────────────────────────────────────
        public decimal? Quantite { get; set; }
        public decimal? PrixUnitaireHT { get; set; }
        public decimal? TauxRemise { get; set; }
        public decimal? RemiseMontant { get; set; }
        /// <summary>
        /// Unlike quantity, price and discount, the three amounts are not nullable and read zero
        /// until assigned; nothing here computes them.
        /// </summary>
        public decimal MontantHT { get; set; }
        public decimal MontantTVA { get; set; }
        public decimal MontantTTC { get; set; }

        // ── TVA ──────────────────────────────────────────────────────────────
        public int? VatRateId { get; set; }
        /// <summary>
        /// The rate value sits beside VatRateId, so a line can carry a rate with or without a rate
        /// reference.
        /// </summary>
        public decimal? TauxTva { get; set; }

        // ── Options ──────────────────────────────────────────────────────────
        public bool IsOptional { get; set; }
        public bool IsOptionalSelected { get; set; }
        public bool HasSubTotal { get; set; }
    }
}
