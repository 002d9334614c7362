using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente un acteur (intervenant) associé à une Affaire (Deal) dans EBP.
/// </summary>
public class DealActorDto
{
	/// <summary>Identifiant unique GUID EBP de la ligne d'acteur dans l'affaire.</summary>
	public Guid EbpUniqueDealActorId { get; set; }

	/// <summary>Lien interne vers l'identifiant local de l'entité (client ou fournisseur) si trouvé.</summary>
	public int? EntityId { get; set; }

	/// <summary>Identifiant EBP du tiers associé à l'acteur.</summary>
	public string ThirdId { get; set; }

	/// <summary>Nom ou raison sociale de l'acteur.</summary>
	public string Name { get; set; }

	/// <summary>Libellé du type d'acteur (ex: maitre d'ouvrage, architecte, etc.).</summary>
	public string ActorType { get; set; }

	/// <summary>Valeur du chiffre d'affaires si l'acteur est de type client.</summary>
	public decimal Turnover { get; set; }

	/// <summary>Indique si l'acteur a été ajouté</summary>
	public bool IsAutoLoaded { get; set; }

	/// <summary>Raw JSON complet du DealActor retourné par l'API EBP (inclut Turnover, Comment, etc.).</summary>
	public string EbpRaw { get; set; }
}
