namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente un frais supplémentaire ou prestation spécifique ajoutée à une Affaire (Deal) dans EBP.
/// </summary>
public class DealExtraCostDto
{
	/// <summary>Identifiant unique GUID EBP du frais supplémentaire dans l'affaire.</summary>
	public Guid EbpUniqueDealExtraCostId { get; set; }

	/// <summary>Libellé / intitulé du frais supplémentaire.</summary>
	public string Caption { get; set; }

	/// <summary>Date d'imputation ou d'exécution du frais.</summary>
	public DateTime ExtraCostDate { get; set; }

	/// <summary>Montant HT du frais supplémentaire.</summary>
	public decimal NetAmountVatExcluded { get; set; }

	/// <summary>Quantité affectée.</summary>
	public decimal Quantity { get; set; }

	/// <summary>Raw JSON complet du DealExtraCost retourné par l'API EBP (inclut Categories, Comment, etc.).</summary>
	public string EbpRaw { get; set; }
}
