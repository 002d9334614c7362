using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using Microsoft.Extensions.Logging;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Model.ToPlan;
namespace AlteRo.ERP.UI.Shared.Services;

public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
{

    public async Task<ApiResult<int?>> EditNumbering(BAppNumberingToEdit numbering) 
    {
        // The framework DTO is named in full, apparently to tell it apart from a screen-side type
        // of the same name; AutoMapper needs a map from BAppNumberingToEdit to it.
        var dto = _mapper.Map<Accecia.Framework.Net.Core.Model.DTO.AppNumberingToEdit>(numbering);

        // The server's answer is an int? rather than the edited object, so the screen model is not
        // refreshed from the response.
        var apiResult = await PostAsync<int?>(
            Routes.Combine("numberingcontroller", "numberingedit"),
            dto: dto);

        // A failed call is only logged as a warning, never thrown; the same ApiResult goes back so
        // the caller reads IsSuccess and ErrorMessage itself.
        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier edit Numbering: {apiResult.ErrorMessage}");

        return apiResult;
    }

    /// <summary>Lit un numérotage pour édition. Envoie Dto vers UI. Exemple AppNumberingToEdit vers BAppNumberingToEdit.</summary>
    public async Task<ApiResult<BAppNumberingToEdit>> GetNumberingByIdForEdit(int numberingId)
    {
        var apiResultDto = await GetAsync<Accecia.Framework.Net.Core.Model.DTO.AppNumberingToEdit>(
            Routes.Combine("numberingcontroller", "numberinggetforedit"),
            new Dictionary<string, object?> { ["numberingId"] = numberingId });

        if (!apiResultDto.IsSuccess)
            _logger.Warn($"Échec métier lecture Numbering: {apiResultDto.ErrorMessage}");

        // MapTo converts the payload to the screen model while keeping the result's status and
        // message, so a failed read still reaches the caller as a failed ApiResult.
        return apiResultDto.MapTo<Accecia.Framework.Net.Core.Model.DTO.AppNumberingToEdit, BAppNumberingToEdit>(_mapper);
    }

    /// <summary>Recherche des numérotages.</summary>
    public async Task<ApiResult<NumberingSearchResponse>> NumberingSearch(NumberingSearchRequest searchRequest, CancellationToken cancelToken = default)
    {
        // The search request goes out as it is, with no mapping, and the response comes back
        // unmapped too; only this pair of types is shared with the API.
        var apiResult = await PostAsync<NumberingSearchResponse>(
            Routes.Combine("numberingcontroller", "numberingsearch"),
            dto: searchRequest,
            cancelToken);

        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier recherche Numberings : {apiResult.ErrorMessage}");

        return apiResult;
    }

    /// <summary>
    /// Reads an intervention still to be scheduled and maps it to its screen model; failures are
    /// logged, not thrown.
    /// </summary>
    public async Task<ApiResult<BInterventionToPlan>> GetInterventionToPlanForEdit(int interventionId)
    {
        var apiResult = await GetAsync<InterventionToPlan>(
            Routes.Combine("interventioncontroller", "interventiontoplangetforedit"),
            new Dictionary<string, object?> { ["interventionId"] = interventionId });

        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier lecture InterventionToPlan : {apiResult.ErrorMessage}");

        return apiResult.MapTo<InterventionToPlan, BInterventionToPlan>(_mapper);
    }

    /// <summary>Lit une intervention pour l'éditer.</summary>
    public async Task<ApiResult<BInterventionToEdit>> GetInterventionForEdit(int interventionId)
    {
        var apiResult = await GetAsync<InterventionToEdit>(
            Routes.Combine("interventioncontroller", "interventiongetforedit"),
            new Dictionary<string, object?> { ["interventionId"] = interventionId });

        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier lecture Intervention : {apiResult.ErrorMessage}");

        return apiResult.MapTo<InterventionToEdit, BInterventionToEdit>(_mapper);
    }

    /// <summary>Edit une intervention.</summary>
    public async Task<ApiResult<int?>> EditIntervention(BInterventionToEdit intervention)
    {
        var dto = _mapper.Map<InterventionToEdit>(intervention);

        var apiResult = await PostAsync<int?>(
            Routes.Combine("interventioncontroller", "interventionedit"),
            dto: dto);

        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier edit Intervention : {apiResult.ErrorMessage}");

        return apiResult;
    }

    /// <summary>
    /// The route segment is "interventionssearch", with the plural, not "interventionsearch".
    /// </summary>
    public async Task<ApiResult<InterventionSearchResponse>> InterventionSearch(InterventionSearchRequest searchRequest, CancellationToken cancelToken = default)
    {
        var apiResult = await PostAsync<InterventionSearchResponse>(
            Routes.Combine("interventioncontroller", "interventionssearch"),
            dto: searchRequest,
            cancelToken);

        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier recherche Interventions : {apiResult.ErrorMessage}");

        return apiResult;
    }

    /// <summary>
    /// Unlike the other searches, this response is mapped to a screen type, so a map from
    /// InterventionToPlanSearchResponse to BInterventionToPlanSearchResponse must exist.
    /// </summary>
    public async Task<ApiResult<BInterventionToPlanSearchResponse>> InterventionToPlanSearch(InterventionToPlanSearchRequest searchRequest, CancellationToken cancelToken = default)
    {
        var apiResult = await PostAsync<InterventionToPlanSearchResponse>(
            Routes.Combine("interventioncontroller", "interventionstoplansearch"),
            dto: searchRequest,
            cancelToken);

        if (!apiResult.IsSuccess)
            _logger.Warn($"Échec métier recherche InterventionsToPlan : {apiResult.ErrorMessage}");

        return apiResult.MapTo<InterventionToPlanSearchResponse, BInterventionToPlanSearchResponse>(_mapper);
    }
}
