/*
 * Payment (reglement) client calls that search, read, save and delete against the reglement
 * controller. Search forwards the caller's cancellation token, which defaults to none. Read and
 * save move between the ReglementToEdit DTO and the BReglementToEdit view model through _mapper.
 * Delete posts a DeleteRequest built from the id and returns the server's DeleteResult. Each
 * method logs a warning on failure and still returns its result, leaving the caller to check
 * IsSuccess.
 */
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
    /// <summary>
    /// Partie "Règlements" du service ERP (Client).
    /// Convention identique à ERPService_Intervention.cs :
    /// les méthodes retournent ApiResult&lt;T&gt; et le ViewModel est mappé
    /// depuis le DTO par ApiResultExtensions.MapTo.
    ///
    /// Endpoints à exposer côté API (controller ReglementController) :
    ///   reglementsearch        POST  ReglementSearchRequest -> ReglementSearchResponse
    ///   reglementgetforedit    GET   ?reglementId=          -> ReglementToEdit
    ///   reglementedit          POST  ReglementToEdit        -> int?
    /// </summary>
    public partial class ERPService 
    {
        public async Task<ApiResult<ReglementSearchResponse>> Reglement_SearchAsync(ReglementSearchRequest request, CancellationToken cancelToken = default)
        {
            var result = await PostAsync<ReglementSearchResponse>(Accecia.Framework.Net.Core.Routes.Combine("reglementcontroller", "reglementsearch"),
                request,
                cancelToken);

            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Reglement_SearchAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<BReglementToEdit>> Reglement_GetForEditAsync(int reglementId)
        {
            var result = await GetAsync<ReglementToEdit>(Accecia.Framework.Net.Core.Routes.Combine("reglementcontroller", "reglementgetforedit"),
                new Dictionary<string, object> { ["reglementId"] = reglementId });

            if (!result.IsSuccess)
            {
                // The id is written into the warning so a failed read can be tied to a specific
                // payment.
                _logger.Warn($"Échec Reglement_GetForEditAsync (id={reglementId}) : {result.ErrorMessage}");
            }
            return ApiResultExtensions.MapTo<ReglementToEdit, BReglementToEdit>(result, _mapper);
        }

        public async Task<ApiResult<int?>> Reglement_EditAsync(BReglementToEdit reglement)
        {
            // The mapped DTO is posted as the body, and the int? result is returned as received.
            var requestVM = _mapper.Map<ReglementToEdit>(reglement);
            var result = await PostAsync<int?>(Accecia.Framework.Net.Core.Routes.Combine("reglementcontroller", "reglementedit"), requestVM);

            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Reglement_EditAsync : {result.ErrorMessage}");
            }
            return result;
        }
    

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> Reglement_DeleteAsync(int reglementId)
    {
        // Routes resolves through the Accecia.Framework.Net.Core using, so this is the same
        // Combine helper the other methods spell out in full.
        var result = await PostAsync<DeleteResult?>(
            Routes.Combine("reglementcontroller", "reglementdelete"),
            new DeleteRequest(reglementId));

        // The result is returned even on failure, so callers must check IsSuccess before reading
        // the DeleteResult, which is itself nullable.
        if (!result.IsSuccess)
            _logger.Warn($"Échec Reglement_DeleteAsync (id={reglementId}) : {result.ErrorMessage}");

        return result;
    }
}
}
