using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente un document d'achat issu d'EBP (Demande de prix, Commande, Facture d'Achat, Avoir Fournisseur, etc.).
/// </summary>
public class PurchaseDocumentDto : IDocumentDto
{
	/// <summary>
	/// Only EbpId is nullable, so a document created locally can exist before EBP gives it an id.
	/// </summary>
	public int Id { get; set; } // Primary Key (Identity)
	public int CompanyId { get; set; }
	public Guid? EbpId { get; set; } // UniqueId
	public string DocumentNumber { get; set; } // DocumentNumberField
	public DateTime? DocumentDate { get; set; }
	public string EbpEntityId { get; set; } // Id du tiers (fournisseur) EBP (ex: éditeur, fabricant)
	public int? EntityId { get; set; } // Local Entity ID mapping
	public decimal AmountHt { get; set; }
	public decimal AmountTtc { get; set; }
	/// <summary>
	/// Stored as a short, unlike the typed enum used on SaleDocumentDto.
	/// </summary>
	public short DocumentType { get; set; } // EbpPurchaseDocumentType
	public string EbpRaw { get; set; }
	public string ConstructionSiteId { get; set; }

	public List<PurchaseDocumentLineDto> Lines { get; set; } = new List<PurchaseDocumentLineDto>();
	public List<AppFileDto> Attachments { get; set; } = new List<AppFileDto>();
}

public class PurchaseDocumentLineDto
{
	public int Id { get; set; }
	public int PurchaseDocumentId { get; set; }
	public Guid? EbpId { get; set; }
	public string EbpDealId { get; set; } // Chantier EBP (DealId)
	public int? DealId { get; set; } // Local Deal ID mapping
	public int? ArticleId { get; set; } // Local Article ID mapping
	public string EbpItemId { get; set; }
	public string Description { get; set; }
	public decimal Quantity { get; set; }
	public decimal UnitPriceHt { get; set; }
	/// <summary>
	/// LineOrder sets the display order of lines, apart from Id.
	/// </summary>
	public int LineOrder { get; set; }
	public string EbpRaw { get; set; }
}
