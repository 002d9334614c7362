using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.EBP;


/// <summary>
/// Représente un document de vente issu d'EBP (Devis, Factures, Commandes, Avenants, Situations de Projet, etc.).
/// </summary>
public class SaleDocumentDto : IDocumentDto
{
	public int CompanyId { get; set; }
	/// <summary>
	/// Typed enum here, whereas the purchase side stores a short.
	/// </summary>
	public EbpSaleDocumentType DocumentType { get; set; }
	public int Id { get; set; } // Primary Key (Identity)
	public Guid? EbpId { get; set; }   // UniqueId de EBP
	public string DocumentNumber { get; set; }
	public DateTime? DocumentDate { get; set; }

	public int? EntityId { get; set; }
	public string EbpEntityId { get; set; } // Id du tiers (client) EBP

	public string EbpDealId { get; set; } // Id de l'affaire (chantier) EBP
	public int? DealId { get; set; } // Clé étrangere locale ver l'affaire

	public decimal AmountHt { get; set; }
	public decimal AmountTtc { get; set; }
	public string EbpRaw { get; set; }

	public List<SaleDocumentLineDto> Lines { get; set; } = new List<SaleDocumentLineDto>();
	public List<AppFileDto> Attachments { get; set; } = new List<AppFileDto>();
}

public class SaleDocumentLineDto
{
	public int Id { get; set; }
	public int SaleDocumentId { get; set; }
	public Guid? EbpId { get; set; }

	// Mapping hybride (Affaire / Article)
	public int? DealId { get; set; } // Clé étrangere locale vers l'affaire
	public string EbpDealId { get; set; } // Id EBP de l'affaire (chantier)
	/// <summary>
	/// EbpDealId and EbpDealUniqueId are two distinct EBP keys for the same deal and must not be
	/// swapped.
	/// </summary>
	public Guid? EbpDealUniqueId { get; set; } // UniqueId EBP de l'affaire utilisé dans les transactions

	public int? ItemId { get; set; } // Clé étrangere locale vers l'article 
	public string EbpItemId { get; set; }
	
	public string Description { get; set; }
	public string DescriptionClear { get; set; }
	public string EbpUnitId { get; set; }
	public string Unit { get; set; }

	public decimal Quantity { get; set; }
	public decimal UnitPriceHt { get; set; }
	/// <summary>
	/// Rates are decimals; their scale (percent or fraction) is not fixed here.
	/// </summary>
	public decimal TotalDiscountRate { get; set; }
	public decimal VatRate { get; set; }
	public int LineOrder { get; set; }
	public string EbpRaw { get; set; }
	/// <summary>
	/// LineType and LineLevel together describe the group hierarchy; detail lines are type 0.
	/// </summary>
	public int LineType { get; set; } // 0 = Details, 1 = Group, 2 = SubGroup
	public int LineLevel { get; set; } // 1 or 2
}
