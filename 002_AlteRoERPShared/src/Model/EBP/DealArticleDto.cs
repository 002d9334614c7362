namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente un article (ou détail d'ouvrage) utilisé et affecté à une Affaire (Deal) dans EBP.
/// </summary>
public class DealArticleDto
{
	/// <summary>Identifiant unique GUID EBP de l'article dans l'affaire.</summary>
	public Guid EbpUniqueDealArticleId { get; set; }

	/// <summary>Identifiant EBP de l'article de référence (source).</summary>
	public string ArticleId { get; set; }

	/// <summary>Libellé de l'article.</summary>
	public string ArticleCaption { get; set; }

	/// <summary>Quantité utilisée de cet article dans le projet.</summary>
	public decimal Quantity { get; set; }

	/// <summary>Quantité totale consommée et enregistrée.</summary>
	public decimal TotalConsumedQuantity { get; set; }

	/// <summary>Montant total consommé et facturé.</summary>
	public decimal TotalConsumedAmount { get; set; }

	/// <summary>Raw JSON complet du DealArticle retourné par l'API EBP.</summary>
	public string EbpRaw { get; set; }
}
