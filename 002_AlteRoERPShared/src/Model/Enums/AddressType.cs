/*
 * EBP address roles. General is 0, so it is the default for unset fields, and AddressDto also
 * treats it as invoicing and delivery.
 */
using System.ComponentModel;

namespace AlteRo.ERP.Shared.Model.Enums;

public enum AddressType
{
	/// <summary>Générale</summary>
	[Description("Générale")]
	General = 0,
	/// <summary>Facturation</summary>
	[Description("Facturation")]
	Invoicing = 1,
	/// <summary>Livraison</summary>
	[Description("Livraison")]
	Delivery = 2,
}
