/*
 * Search result carrying DevisToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class DevisSearchResponse : BaseSearchResponse<DevisToList>
{
}
