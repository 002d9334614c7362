/*
 * Search result carrying InterventionToPlan rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class InterventionToPlanSearchResponse : BaseSearchResponse<InterventionToPlan>
{
}
