/*
 * Search request and response for addresses, filtered by company with optional entity and
 * address-type filters; results come back as AddressToList items.
 */
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.Service;

public class AddressSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? EntityId { get; set; } // Optionnel
    public AddressType? EbpTypeId { get; set; } // Optionnel
}

public class AddressSearchResponse : BaseSearchResponse<AddressToList>
{
}
