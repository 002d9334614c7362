/*
 * Search response whose result items are DealObservationToList rows.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class DealObservationSearchResponse : BaseSearchResponse<DealObservationToList>
{
}
