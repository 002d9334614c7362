/*
 * Search result carrying FactureToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class FactureSearchResponse : BaseSearchResponse<FactureToList>
{
}
