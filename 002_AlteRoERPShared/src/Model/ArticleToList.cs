/*
 * Article row for lists: a per-company article with its EbpId code, caption, family code and
 * family caption together, sale and purchase prices, unit and DescomClear text.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class ArticleToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public string? EbpId { get; set; }
		public string? Caption { get; set; }
		public string? EbpFamilyId { get; set; }
		public string? ArticleFamilyCaption { get; set; }
		public decimal? SalePriceHt { get; set; }
		public decimal? PurchasePriceHt { get; set; }
		public string? UnitId { get; set; }
		public string? DescomClear { get; set; }
	}
}
