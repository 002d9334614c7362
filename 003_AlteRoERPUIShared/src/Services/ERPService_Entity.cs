/*
 * Deletes an entity by id: the id is wrapped in a delete request and posted to the entities
 * controller's delete route, and the result is returned to the caller whether or not it succeeded.
 */
using System.Net.Http;
using System.Net.Http.Json;

using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;

using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Shared.Services;
public partial class ERPService
{
    public virtual async Task<ApiResult<DeleteResult?>> Entity_DeleteAsync(int entityId)
    {
        var request = new DeleteRequest(entityId);
        var result = await PostAsync<DeleteResult?>(Routes.Combine("entitiescontroller", "entitydelete"), request);
        // A failed result is only logged as a warning, with the id and error message, and is not
        // thrown, so callers must check IsSuccess themselves.
        if (!result.IsSuccess) _logger.Warn($"Échec métier Entity_DeleteAsync (id={entityId}) : {result.ErrorMessage}");
        return result;
    }


}
