/*
 * Sale document kinds, with French labels in Description attributes. The values run from 1 to 11
 * with no 0, so an unset field of this type holds 0, which matches no named member.
 */
using System.ComponentModel;

namespace AlteRo.ERP.Shared.Model.Enums;

public enum EbpSaleDocumentType
{
	[Description("Devis / Saisie")]
	Devis = 1,
	[Description("Facture / Vente Comptoir")]
	Facture = 2,
	[Description("Devis d'Étude")]
	DevisEtude = 3,
	[Description("Commande")]
	Commande = 4,
	[Description("Avenant")]
	Avenant = 5,
	[Description("Bon de Livraison")]
	BonLivraison = 6,
	[Description("Situation de Projet")]
	Situation = 7,
	[Description("Bon de Retour")]
	BonRetour = 8,
	[Description("Avoir")]
	Avoir = 9,
	[Description("Facture d'Acompte")]
	FactureAcompte = 10,
	[Description("Avoir d'Acompte")]
	AvoirAcompte = 11
}
