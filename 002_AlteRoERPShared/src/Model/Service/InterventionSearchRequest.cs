/*
 * Intervention filters in which even the company is optional, along with deal, date range and user
 * ids.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class InterventionSearchRequest : BaseSearchRequest
{
    public int? CompanyId { get; set; }
    public int? DealId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public List<int> UsersIds { get; set; }
}
