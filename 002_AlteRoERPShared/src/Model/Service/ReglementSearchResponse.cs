/*
 * Search result carrying ReglementToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class ReglementSearchResponse : BaseSearchResponse<ReglementToList>
{
}
