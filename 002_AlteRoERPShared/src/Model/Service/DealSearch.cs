/*
 * Search request and response for deals, scoped to a company with an optional list of deal ids to
 * target.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class DealSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public List<int>? DealIdsToSearch { get; set; }
}

public class DealSearchResponse : BaseSearchResponse<DealToList>
{
}
