/*
 * Search result carrying InterventionToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class InterventionSearchResponse : BaseSearchResponse<InterventionToList>
{
}
