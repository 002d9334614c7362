/*
 * Client calls for interventions and for interventions to plan, all sent to the intervention
 * controller. Searches post the caller's request along with its cancellation token. Reads send the
 * id as a query parameter and convert the returned shared DTO to the UI view model through
 * ApiResultExtensions.MapTo. Edits map the view model back to the shared DTO and post it as the
 * body. Every failure is logged as a warning and the result is still returned, so callers must
 * check IsSuccess themselves.
 */
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Model.ToPlan;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService 
    {
        public async Task<ApiResult<InterventionSearchResponse>> Interventions_Search(InterventionSearchRequest searchRequest, CancellationToken cancelToken)
        {
            // The search response is returned as the shared type without mapping, unlike
            // InterventionsToPlan_Search.
            var result = await PostAsync<InterventionSearchResponse>(Accecia.Framework.Net.Core.Routes.Combine("interventioncontroller", "interventionssearch"), searchRequest, cancelToken);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier recherche Interventions : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<BInterventionToEdit?>> Intervention_GetForEditAsync(int interventionId)
        {
            var result = await GetAsync<AlteRo.ERP.Shared.Model.InterventionToEdit>(Accecia.Framework.Net.Core.Routes.Combine("interventioncontroller", "interventiongetforedit"), new Dictionary<string, object> { ["interventionId"] = interventionId });
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier lecture Intervention : {result.ErrorMessage}");
            }
            // MapTo is reached whether or not the call succeeded, so it also receives failed
            // results when converting InterventionToEdit into BInterventionToEdit with _mapper.
            return ApiResultExtensions.MapTo<AlteRo.ERP.Shared.Model.InterventionToEdit, BInterventionToEdit>(result, _mapper);
        }

        public async Task<ApiResult<int?>> Intervention_EditAsync(BInterventionToEdit intervention)
        {
            var requestVM = _mapper.Map<AlteRo.ERP.Shared.Model.InterventionToEdit>(intervention);
            // The mapped DTO itself is the request body, not wrapped in a request object, and the
            // int? payload is passed back untouched.
            var result = await PostAsync<int?>(Accecia.Framework.Net.Core.Routes.Combine("interventioncontroller", "interventionedit"), requestVM);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier edit Intervention : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<BInterventionToPlanSearchResponse>> InterventionsToPlan_Search(InterventionToPlanSearchRequest searchRequest, CancellationToken cancelToken)
        {
            var result = await PostAsync<InterventionToPlanSearchResponse>(Accecia.Framework.Net.Core.Routes.Combine("interventioncontroller", "interventionstoplansearch"), searchRequest, cancelToken);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier recherche InterventionsToPlan : {result.ErrorMessage}");
            }
            // This search response is mapped to BInterventionToPlanSearchResponse before
            // returning, so callers get view models rather than the shared response type.
            return ApiResultExtensions.MapTo<InterventionToPlanSearchResponse, BInterventionToPlanSearchResponse>(result, _mapper);
        }

        public async Task<ApiResult<BInterventionToPlan?>> InterventionToPlan_GetForEditAsync(int interventionId)
        {
            var result = await GetAsync<AlteRo.ERP.Shared.Model.InterventionToPlan>(Accecia.Framework.Net.Core.Routes.Combine("interventioncontroller", "interventiontoplangetforedit"), new Dictionary<string, object> { ["interventionId"] = interventionId });
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier lecture InterventionToPlan : {result.ErrorMessage}");
            }
            return ApiResultExtensions.MapTo<AlteRo.ERP.Shared.Model.InterventionToPlan, BInterventionToPlan>(result, _mapper);
        }

        public async Task<ApiResult<int?>> InterventionToPlan_EditAsync(BInterventionToPlan intervention)
        {
            // Mirrors Intervention_EditAsync but maps to the InterventionToPlan DTO and posts to
            // interventiontoplanedit.
            var requestVM = _mapper.Map<AlteRo.ERP.Shared.Model.InterventionToPlan>(intervention);
            var result = await PostAsync<int?>(Accecia.Framework.Net.Core.Routes.Combine("interventioncontroller", "interventiontoplanedit"), requestVM);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier edit InterventionToPlan : {result.ErrorMessage}");
            }
            return result;
        }
    }
}
