/*
 * Carries an EBP third party, either a customer or a supplier, together with its addresses and
 * contacts. Each child keeps its own EBP unique id and raw JSON. Address roles are not stored:
 * they are computed from the address type, so changing EbpTypeId changes every role flag at once.
 * Contact roles, by contrast, are plain stored booleans.
 */
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.EBP;

public class EntityDto
{
	public int Id { get; set; }
	public Guid? EbpUniqueEntityId { get; set; }

	/// <summary>
	/// EbpId and Name start as empty strings, while the other strings start as null.
	/// </summary>
	public string EbpId { get; set; } = string.Empty;
	public string Name { get; set; } = string.Empty;
	/// <summary>
	/// Despite its name, this holds the EntityType enum rather than an id, and an unset value means
	/// Customer (0).
	/// </summary>
	public EntityType EbpTypeId { get; set; }
	public string Siren { get; set; }
	public string Siret { get; set; }
	public string VatNumber { get; set; }
	public string CodeComptable { get; set; }
	public int CustomerTypology { get; set; }
	public List<AddressDto> Addresses { get; set; } = new List<AddressDto>();
	public List<ContactDto> Contacts { get; set; } = new List<ContactDto>();
	public int ActiveState { get; set; } // 0 = Actif, 3 = Supprimé
	public int CompanyId { get; set; }
	public DateTime? LastSync { get; set; }
	public string EbpRaw { get; set; }
}

public class AddressDto
{
	public int Id { get; set; }
	public int? EntityId { get; set; }
	public AddressType EbpTypeId { get; set; }
	public string Address1 { get; set; }
	public string Address2 { get; set; }
	public string Address3 { get; set; }
	public string Address4 { get; set; }
	public string ZipCode { get; set; }
	public string City { get; set; }
	/// <summary>
	/// Each "Main" flag matches exactly one type, so a General address reports IsMain but neither
	/// IsMainInvoicing nor IsMainDelivery.
	/// </summary>
	public bool IsMain => EbpTypeId == AddressType.General;
	public bool IsMainInvoicing => EbpTypeId == AddressType.Invoicing;
	public bool IsMainDelivery => EbpTypeId == AddressType.Delivery;
	public int CompanyId { get; set; }
	public Guid? EbpUniqueAddressId { get; set; }
	public string EbpRaw { get; set; }
	public bool IsContractor => EbpTypeId == AddressType.General; // AddressType.General
	/// <summary>
	/// These flags are wider than the "Main" ones because General also qualifies. With EbpTypeId =
	/// General, IsInvoicing and IsDelivery are both true. With Delivery, IsInvoicing is false and
	/// IsDelivery is true.
	/// </summary>
	public bool IsInvoicing => EbpTypeId == AddressType.General || EbpTypeId == AddressType.Invoicing; // AddressType.General or AddressType.Invoicing
	public bool IsDelivery => EbpTypeId == AddressType.General || EbpTypeId == AddressType.Delivery; // AddressType.General or AddressType.Delivery
	/// <summary>
	/// Defaults to FR when not set.
	/// </summary>
	public string CountryIsoCode { get; set; } = "FR";
}

public class ContactDto
{
	public int Id { get; set; }
	public int? EntityId { get; set; }
	public string Name { get; set; }
	public string FirstName { get; set; }
	public string Email { get; set; }
	public string Phone { get; set; }
	public string CellPhone { get; set; }
	public string Function { get; set; }
	public bool IsMainInvoicing { get; set; }
	public bool IsMainDelivery { get; set; }
	public int CompanyId { get; set; }
	public Guid? EbpUniqueContactId { get; set; }
	public string EbpRaw { get; set; }
}
