/*
 * Holds an EBP article with its prices excluding tax, its family and its accounting accounts. EBP
 * string or GUID ids sit next to nullable local ids such as ArticleFamilyId and VatId.
 */
namespace AlteRo.ERP.Shared.Model.EBP;

public class ItemDto
{
	public int Id { get; set; }
	public Guid EbpUniqueArticleId { get; set; }
	public string EbpId { get; set; }
	public string Caption { get; set; }

	public string EbpFamilyId { get; set; }
	public int? ArticleFamilyId { get; set; }
	public decimal SalePriceHT { get; set; }
	public decimal PurchasePriceHT { get; set; }
	public string UnitId { get; set; }
	public string EbpRaw { get; set; }

	public string Descom { get; set; }

	public string DescomClear{ get; set; }

	/// <summary>
	/// Starts as an empty list, so accounts can be added without a null check.
	/// </summary>
	public List<ItemAccountDto> Accounts { get; set; } = new();
}

public class ItemAccountDto
{
	public Guid EbpUniqueArticleAcountId { get; set; }
	public Guid VatEbpId { get; set; }
	public int? ArticleId { get; set; }
	public int? VatId { get; set; }
	public string AccountSale { get; set; }
	public string AccountPurchase { get; set; }
	public string EbpRaw { get; set; }
}
