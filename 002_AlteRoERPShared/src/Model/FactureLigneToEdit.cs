/*
 * Editable invoice line: article link, quantity, discount rate or amount, unit price, HT, TVA and
 * TTC amounts, and TVA rate, plus layout data such as order, nesting level, and optional, subtotal
 * and title flags.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class FactureLigneToEdit
	{
		public int? Id { get; set; }
		public int? FactureId { get; set; }
		public int? ArticleId { get; set; }
		public int NumeroLigne { get; set; }
		public string Unite { get; set; } = "";
		public decimal? Quantite { get; set; }
		public decimal? TauxRemise { get; set; }
		public decimal? RemiseMontant { get; set; }
		public decimal? PrixUnitaireHT { get; set; }
		/// <summary>
		/// These three amounts are non-nullable and not computed here, so they stay 0 until set.
		/// </summary>
		public decimal MontantHT { get; set; }
		public decimal MontantTVA { get; set; }
		public decimal MontantTTC { get; set; }
		public decimal? TauxTva { get; set; }
		public string? Descom { get; set; }
		public string? DescomClear { get; set; }

		public int LineIndex { get; set; }
		/// <summary>
		/// LineLevel starts at 0; LineLevelText is set separately and is not derived from it.
		/// </summary>
		public int LineLevel { get; set; } = 0;
		public string? LineLevelText { get; set; }

		public bool IsOptional { get; set; } = false;
		public bool IsOptionalSelected { get; set; } = false;

		public bool HasSubTotal { get; set; } = false;

		public bool IsTitle { get; set; } = false;
	}
}
