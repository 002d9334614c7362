using System.ComponentModel;

namespace AlteRo.ERP.Shared.Model.Enums;

/// <summary>
/// Values are not contiguous, so 4 and 5 are not defined members; casting them gives an unnamed
/// value.
/// </summary>
public enum EbpPurchaseDocumentType
{
	/// <summary>Demande de prix</summary>
	[Description("Demande de prix")]
	PriceQuery = 1,

	/// <summary>Facture d'Achat</summary>
	[Description("Facture d'Achat")]
	Invoice = 2,

	/// <summary>Avoir Fournisseur</summary>
	[Description("Avoir Fournisseur")]
	CreditMemo = 3,

	/// <summary>Bon de Réception</summary>
	[Description("Bon de Réception")]
	ReceiptNote = 6,

	/// <summary>Bon de Retour Fournisseur</summary>
	[Description("Bon de Retour Fournisseur")]
	Return = 7,
	
	/// <summary>Commande Fournisseur</summary>
	[Description("Commande Fournisseur")]
	PurchaseOrder = 8
}
