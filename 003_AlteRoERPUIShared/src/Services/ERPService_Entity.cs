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
        // The result type is nullable, so a successful call may still return no DeleteResult.
        var result = await PostAsync<DeleteResult?>(Routes.Combine("entitiescontroller", "entitydelete"), request);
        if (!result.IsSuccess) _logger.Warn($"Échec métier Entity_DeleteAsync (id={entityId}) : {result.ErrorMessage}");
        return result;
    }

    public virtual async Task<ApiResult<int?>> Entity_EditAsync(BEntityToEdit entity)
    {
        // The server EntityToEdit is posted directly, not wrapped in a request object as the devis
        // calls are.
        var _serveurEntity = _mapper.Map<EntityToEdit>(entity);
        // A successful save may return a null id; callers must check the value as well as
        // IsSuccess.
        var result = await PostAsync<int?>(Routes.Combine("entitiescontroller", "entityedit"), _serveurEntity);
        if (!result.IsSuccess) _logger.Warn($"Échec métier Entity_EditAsync : {result.ErrorMessage}");
        return result;
    }

    public virtual async Task<ApiResult<BEntityToEdit>> Entity_GetForEditAsync(int entityId)
    {
        var result = await GetAsync<EntityToEdit>(Routes.Combine("entitiescontroller", "entitygetforedit"), new Dictionary<string, object> { { "entityId", entityId } });
        if (!result.IsSuccess) _logger.Warn($"Échec métier Entity_GetForEditAsync (id={entityId}) : {result.ErrorMessage}");
        // Mapping back to BEntityToEdit happens only after the failure is logged.
        return result.MapTo<EntityToEdit, BEntityToEdit>(_mapper);
    }
}
