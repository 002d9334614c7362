using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Shared.Services;

public partial class ERPService : FileService<BAuthenticatedUser>, IERPService, IFileService
{
    /// <summary>
    /// Unlike the other calls, search forwards the caller's cancellation token and returns the
    /// server response without conversion.
    /// </summary>
    public async Task<ApiResult<AlteRo.ERP.Shared.Model.Service.ReglementSearchResponse>> Reglement_SearchAsync(AlteRo.ERP.Shared.Model.Service.ReglementSearchRequest request, CancellationToken cancelToken = default)
    {
        var result = await PostAsync<AlteRo.ERP.Shared.Model.Service.ReglementSearchResponse>(Routes.Combine("reglementcontroller", "reglementsearch"), request, cancelToken);

        // Failures are only logged here, never thrown; the result goes back to the caller
        // unchanged.
        if (!result.IsSuccess)
            _logger.Warn($"Échec Reglement_SearchAsync : {result.ErrorMessage}");

        return result;
    }

    /// <inheritdoc />
    public async Task<ApiResult<BReglementToEdit>> Reglement_GetForEditAsync(int reglementId)
    {
        var result = await GetAsync<AlteRo.ERP.Shared.Model.ReglementToEdit>(
            Routes.Combine("reglementcontroller", "reglementgetforedit"),
            new Dictionary<string, object> { { "reglementId", reglementId } });

        if (!result.IsSuccess)
            _logger.Warn($"Échec Reglement_GetForEditAsync (id={reglementId}) : {result.ErrorMessage}");

        // Mapping runs even when the call failed, so the returned result keeps the failure and its
        // error message while converting the server model to the editable one; callers check
        // IsSuccess before reading the value.
        return result.MapTo<AlteRo.ERP.Shared.Model.ReglementToEdit, BReglementToEdit>(_mapper);
    }

    /// <inheritdoc />
    public async Task<ApiResult<int?>> Reglement_EditAsync(BReglementToEdit reglement)
    {
        // The editable model is converted back to the shared server type before posting, because
        // the back office expects its own shape rather than the client-side one.
        var serviceReglement = _mapper.Map<AlteRo.ERP.Shared.Model.ReglementToEdit>(reglement);
        // The int? returned by edit calls is read as the identifier of the saved record; a failed
        // call still returns the result, so callers must not assume a value is present.
        var result = await PostAsync<int?>(Routes.Combine("reglementcontroller", "reglementedit"), serviceReglement);

        if (!result.IsSuccess)
            _logger.Warn($"Échec Reglement_EditAsync : {result.ErrorMessage}");

        return result;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> Reglement_DeleteAsync(int reglementId)
    {
        // Deletion goes through POST with a DeleteRequest body instead of an HTTP DELETE; the
        // DeleteResult tells the caller how the back office handled the removal.
        var result = await PostAsync<DeleteResult?>(
            Routes.Combine("reglementcontroller", "reglementdelete"),
            new DeleteRequest(reglementId));

        if (!result.IsSuccess)
            _logger.Warn($"Échec Reglement_DeleteAsync (id={reglementId}) : {result.ErrorMessage}");

        return result;
    }

    // ══════════════════════════════════════════════════════════
    // ×× RelanceParametres_*
    // ══════════════════════════════════════════════════════════

    /// <inheritdoc />
    public async Task<ApiResult<List<BRelanceParametresToEdit>>> RelanceParametres_GetAllAsync()
    {
        var result = await GetAsync<List<AlteRo.ERP.Shared.Model.RelanceParametresToEdit>>(
            Routes.Combine("relancecontroller", "relanceparametresgetall"),
            new Dictionary<string, object>());

        if (!result.IsSuccess)
            _logger.Warn($"Échec RelanceParametres_GetAllAsync : {result.ErrorMessage}");

        // The whole list is mapped in one pass, so each server item becomes one editable item in
        // the same order.
        return result.MapTo<List<AlteRo.ERP.Shared.Model.RelanceParametresToEdit>, List<BRelanceParametresToEdit>>(_mapper);
    }

    /// <inheritdoc />
    public async Task<ApiResult<int?>> RelanceParametres_EditAsync(BRelanceParametresToEdit parametres)
    {
        var serviceParametres = _mapper.Map<AlteRo.ERP.Shared.Model.RelanceParametresToEdit>(parametres);
        var result = await PostAsync<int?>(
            Routes.Combine("relancecontroller", "relanceparametresedit"),
            serviceParametres);

        if (!result.IsSuccess)
            _logger.Warn($"Échec RelanceParametres_EditAsync : {result.ErrorMessage}");

        return result;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> RelanceParametres_DeleteAsync(int relanceParametresId)
    {
        var result = await PostAsync<DeleteResult?>(
            Routes.Combine("relancecontroller", "relanceparametresdelete"),
            new DeleteRequest(relanceParametresId));

        if (!result.IsSuccess)
            _logger.Warn($"Échec RelanceParametres_DeleteAsync : {result.ErrorMessage}");

        return result;
    }

    // ══════════════════════════════════════════════════════════
    // ×× Relance_*
    // ══════════════════════════════════════════════════════════

    /// <inheritdoc />
    public async Task<ApiResult<BRelanceToEdit>> Relance_GetForEditAsync(int factureId, int relanceParametresId)
    {
        // A reminder is looked up by both invoice and reminder-settings identifiers, so the same
        // invoice can yield a different reminder for each settings entry.
        var result = await GetAsync<AlteRo.ERP.Shared.Model.RelanceToEdit>(
            Routes.Combine("relancecontroller", "relancegetforedit"),
            new Dictionary<string, object>
            {
                { "factureId",           factureId },
                { "relanceParametresId", relanceParametresId }
            });

        if (!result.IsSuccess)
            _logger.Warn($"Échec Relance_GetForEditAsync (factureId={factureId}) : {result.ErrorMessage}");

        return result.MapTo<AlteRo.ERP.Shared.Model.RelanceToEdit, BRelanceToEdit>(_mapper);
    }

    /// <inheritdoc />
    public async Task<ApiResult<int?>> Relance_EditAsync(BRelanceToEdit relance)
    {
        var serviceRelance = _mapper.Map<AlteRo.ERP.Shared.Model.RelanceToEdit>(relance);
        var result = await PostAsync<int?>(Routes.Combine("relancecontroller", "relanceedit"), serviceRelance);

        if (!result.IsSuccess)
            _logger.Warn($"Échec Relance_EditAsync : {result.ErrorMessage}");

        return result;
    }
}
