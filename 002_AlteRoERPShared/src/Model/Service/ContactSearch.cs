/*
 * Search request and response for contacts, scoped to a company and optionally to a single entity.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class ContactSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? EntityId { get; set; } // Optionnel
}

public class ContactSearchResponse : BaseSearchResponse<ContactToList>
{
}
