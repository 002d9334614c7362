/*
 * Filters for interventions to plan: an optional company and date range, user ids, and IsPlaned,
 * which defaults to false.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class InterventionToPlanSearchRequest : BaseSearchRequest
{
    public int? CompanyId { get; set; }
    public bool IsPlaned { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public List<int> UsersIds { get; set; }
}
