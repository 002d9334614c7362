namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente une Affaire (Deal) issue d'EBP.
/// Une affaire regroupe les devis, les factures et les frais liés à un projet spécifique.
/// </summary>
public class DealDto
{
	/// <summary>
	/// Local key; EbpId holds the EBP string identifier.
	/// </summary>
	public int Id { get; set; }

	/// <summary>Identifiant EBP de l'affaire (System ID EBP, souvent au format GUID).</summary>
	public string EbpId { get; set; }

	/// <summary>Intitulé de l'affaire tel que saisi par l'utilisateur.</summary>
	public string Caption { get; set; }

	/// <summary>Date unique associée à l'affaire (souvent sa date de création ou date d'ouverture).</summary>
	public DateTime? DealDate { get; set; }

	/// <summary>Montant HT des coûts d'achat prévisionnels.</summary>
	public decimal PredictedCosts { get; set; }

	/// <summary>Montant HT de chiffre d'affaires prévisionnel.</summary>
	public decimal PredictedSales { get; set; }

	/// <summary>Liste des acteurs / intervenants rattachés au projet (client, maître d'œuvre, etc.).</summary>
	public List<DealActorDto> Actors { get; set; } = new List<DealActorDto>();

	/// <summary>Liste des sous-détails ou articles utilisés et affectés à cette affaire.</summary>
	public List<DealArticleDto> Articles { get; set; } = new List<DealArticleDto>();

	/// <summary>Liste des frais supplémentaires ou ouvrages spécifiques ajoutés au projet.</summary>
	public List<DealExtraCostDto> ExtraCosts { get; set; } = new List<DealExtraCostDto>();

	/// <summary>Contenu brut récupéré depuis l'API EBP (JSON brut de l'affaire, incluant listes précises)</summary>
	public string EbpRaw { get; set; }
}
