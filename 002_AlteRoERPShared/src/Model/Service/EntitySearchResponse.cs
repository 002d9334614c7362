/*
 * Search result carrying EntityToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class EntitySearchResponse : BaseSearchResponse<EntityToList>
{
}
