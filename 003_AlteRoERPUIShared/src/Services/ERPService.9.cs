using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Common;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AutoMapper;
using Microsoft.Extensions.Logging;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Shared.Services
{
    /// <summary>
    /// Service métier ERP : opérations sur les affaires (Deal) et les devis.
    /// </summary>
    public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
    {

        /// <summary>
        /// Failures are logged as warnings and returned to the caller, never thrown, so the caller
        /// decides how to react.
        /// </summary>
        public async Task<ApiResult<DeleteResult?>> Deal_DeleteAsync(int dealId)
        {
            // Only deal and quote deletions go through DeleteRequest; the outcome comes back as a
            // DeleteResult rather than a bare success flag.
            ApiResult<DeleteResult?> result = await PostAsync<DeleteResult?>(Routes.Combine("dealcontroller", "dealdelete"), new DeleteRequest(dealId), CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_DeleteAsync (id={dealId}) : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<int?>> Deal_EditAsync(BDealToEdit deal)
        {
            // The UI model is mapped to the shared DealToEdit before posting, so any field missing
            // from the AutoMapper profile is silently dropped from the request.
            var dealToEdit = _mapper.Map<DealToEdit>(deal);
            // The returned int is the id the server reports for the saved deal; it may be null on
            // failure.
            ApiResult<int?> result = await PostAsync<int?>(Routes.Combine("dealcontroller", "dealedit"), dealToEdit, CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_EditAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<BDealToEdit?>> Deal_GetForEditAsync(int dealId)
        {
            ApiResult<DealToEdit?> result = await GetAsync<DealToEdit>(Routes.Combine("dealcontroller", "dealgetforedit"), new Dictionary<string, object>
            {
                ["dealId"] = dealId
            }, CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_GetForEditAsync (id={dealId}) : {result.ErrorMessage}");
            }
            // Mapping runs even when the call failed, so callers get the same ApiResult shape with
            // the error carried over and must check IsSuccess before reading the data.
            return result.MapTo<DealToEdit, BDealToEdit>(_mapper);
        }

        public async Task<ApiResult<List<DealNearbyResult>?>> Deal_GetNearbyAsync(int dealId, double radiusInKm)
        {
            // Both values travel as query parameters; the radius is in kilometres and is passed to
            // the server unchanged, with no range check here.
            ApiResult<List<DealNearbyResult>?> result = await GetAsync<List<DealNearbyResult>>(Routes.Combine("dealcontroller", "dealgetnearby"), new Dictionary<string, object>
            {
                ["dealId"] = dealId,
                ["radiusInKm"] = radiusInKm
            }, CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_GetNearbyAsync (id={dealId}) : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<bool>> Deal_LinkFileAsync(int dealId, int appFileId)
        {
            // The anonymous body's property names, DealId and AppFileId, must match what the
            // endpoint binds; renaming them breaks the link silently.
            ApiResult<bool> result = await PostAsync<bool>(Routes.Combine("dealcontroller", "deallinkfile"), new
            {
                DealId = dealId,
                AppFileId = appFileId
            }, CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_LinkFileAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<DealSearchResponse?>> Deal_SearchAsync(DealSearchRequest request, CancellationToken cancelToken)
        {
            // This is the only call that honours the caller's token, so a search that is replaced
            // or abandoned can be cancelled; the others always run to completion.
            ApiResult<DealSearchResponse?> result = await PostAsync<DealSearchResponse>(Routes.Combine("dealcontroller", "dealsearch"), request, cancelToken);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_SearchAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<bool>> Deal_UnlinkFileAsync(int dealId, int appFileId)
        {
            ApiResult<bool> result = await PostAsync<bool>(Routes.Combine("dealcontroller", "dealunlinkfile"), new
            {
                DealId = dealId,
                AppFileId = appFileId
            }, CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_UnlinkFileAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<DeleteResult?>> Devis_DeleteAsync(int devisId)
        {
            ApiResult<DeleteResult?> result = await PostAsync<DeleteResult?>(Routes.Combine("deviscontroller", "devisdelete"), new DeleteRequest(devisId), CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Devis_DeleteAsync (id={devisId}) : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<int?>> Devis_EditAsync(BDevisToEdit devis)
        {
            // Same mapping rule as for deals: BDevisToEdit is converted to DevisToEdit before it
            // is sent.
            var devisToEdit = _mapper.Map<DevisToEdit>(devis);
            ApiResult<int?> result = await PostAsync<int?>(Routes.Combine("deviscontroller", "devisedit"), devisToEdit, CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Devis_EditAsync : {result.ErrorMessage}");
            }
            return result;
        }
    }
}
