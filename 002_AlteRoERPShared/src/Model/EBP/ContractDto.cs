namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente un Contrat de Maintenance ou d'Assistance issu d'EBP.
/// Il regroupe le planning de génération des factures et les lignes d'articles (coûts forfaitaires ou variables).
/// </summary>
public class ContractDto
{
	/// <summary>
	/// Local key, kept apart from the EbpId string used by EBP.
	/// </summary>
	public int Id { get; set; }

	/// <summary>Identifiant EBP du contrat (System ID EBP, souvent au format GUID).</summary>
	public string EbpId { get; set; }

	/// <summary>Identifiant EBP de l'affaire parente associée à ce contrat (System ID EBP de la Deal).</summary>
	public string EbpDealId { get; set; }

	/// <summary>Lien interne vers l'identifiant local de l'Affaire parente.</summary>
	public int? DealId { get; set; }

	/// <summary>Identifiant EBP du client bénéficiaire de la maintenance.</summary>
	public string CustomerEbpId { get; set; }

	/// <summary>Lien interne vers l'identifiant local du client bénéficiaire.</summary>
	public int? EntityId { get; set; }

	/// <summary>Libellé du contrat.</summary>
	public string Caption { get; set; }

	/// <summary>Date de début d'exécution du contrat.</summary>
	public DateTime? StartDate { get; set; }

	/// <summary>Date de fin d'exécution du contrat.</summary>
	public DateTime? EndDate { get; set; }

	/// <summary>Date prévisionnelle de la prochaine facturation programmée.</summary>
	public DateTime? NextInvoiceDate { get; set; }

	/// <summary>Récapitulatif ou lignes de descriptif du contrat issus d'EBP.</summary>
	public List<ContractLineDto> Lines { get; set; } = new List<ContractLineDto>();

	/// <summary>Liste des pièces jointes rattachées au contrat (storage via AppFile).</summary>
	public List<AppFileDto> Attachments { get; set; } = new List<AppFileDto>();

	/// <summary>Contenu brut récupéré depuis l'API EBP (JSON brut du contrat).</summary>
	public string EbpRaw { get; set; }
}

/// <summary>
/// Représente une ligne d'article dans le descriptif d'un contrat de maintenance EBP.
/// </summary>
public class ContractLineDto
{
	/// <summary>Identifiant unique GUID EBP de la ligne d'article du contrat.</summary>
	public Guid EbpUniqueContractLineId { get; set; }

	/// <summary>Identifiant EBP de l'article associé.</summary>
	public string ItemEbpId { get; set; }

	/// <summary>Lien interne vers l'article (si existant).</summary>
	public int? ArticleId { get; set; }

	/// <summary>Libellé descriptif en clair de la ligne.</summary>
	public string Description { get; set; }

	/// <summary>Quantité affectée à cette ligne de contrat.</summary>
	public decimal Quantity { get; set; }

	/// <summary>Prix unitaire HT spécifique configuré pour ce contrat.</summary>
	public decimal UnitPriceHT { get; set; }

	/// <summary>Raw JSON complet de la ligne retournée par l'API EBP (ContractLine).</summary>
	public string EbpRaw { get; set; }
}
