namespace AlteRo.ERP.UI.Shared.Services;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.Core.Configuration;
using Microsoft.Extensions.Http;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using System.Net.Http.Json;
using Accecia.Framework.Net.UI.Core.Extensions;
using AlteRo.ERP.Shared.Model;
using DeleteRequest = Accecia.Framework.Net.Core.Model.Service.DeleteRequest;

/// <summary>
/// Service responsible for ERP API operations.
/// </summary>
/// <remarks>
/// This service extends the base <see cref="ApiService{TUser}"/> provided by the NuGet package
/// and adds company-specific functionality.
/// 
/// Key features:
/// - Company retrieval, edition and deletion
/// - Company report settings management
/// - AutoMapper-powered DTO ↔ DOM transformations
/// 
/// Uses the ApiResult pattern from the NuGet package for standardized error handling.
/// </remarks>
public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
{
    #region Company Management Methods

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyToEdit>> GetCompanyAsync(int companyId)
    {

        // Route parts are joined with Routes.Combine, and the company id is sent as a query value
        // named "companyId".
        var result = await GetAsync<Accecia.Framework.Net.Core.Model.DTO.AppCompanyToEdit>(
               Accecia.Framework.Net.Core.Routes.Combine("company", "companygetforedit"),
                   new Dictionary<string, object> { { "companyId", companyId } });

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier lecture Company: {result.ErrorMessage}");
        }
        // MapTo converts the server type to the screen model for both success and failure, so the
        // caller always gets an ApiResult.
        return result.MapTo<Accecia.Framework.Net.Core.Model.DTO.AppCompanyToEdit, AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyToEdit>(_mapper);
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyEbpConfig>> GetCompanyEbpConfigAsync(int companyId)
    {
        // Reads the company's EBP link settings; the server is addressed by "company/getebpconfig"
        // with the company id passed as a query value.
        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "getebpconfig");
        
        var result = await GetAsync<AppCompanyEbpConfig>(
            route,
            new Dictionary<string, object> { { "companyId", companyId } });
            
        // Unlike the other calls, this one also guards against a null result, and the log message
        // uses "?." so it still builds when result is null; Trim removes the trailing space left
        // when there is no error message.
        if (result == null || !result.IsSuccess)
        {
            _logger.Warn($"Aucune configuration EBP trouvée pour la société {companyId} ou erreur serveur. {result?.ErrorMessage}".Trim());
        }
        
        // A failed result is still passed through MapTo, so callers get the failure rather than an
        // exception; the warning above is the only side effect.
        return result.MapTo<AppCompanyEbpConfig, AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyEbpConfig>(_mapper);
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<int?>> CompanyEditAsync(
            AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyToEdit company)
    {

        // The screen model is mapped back to the server type before posting, so any field missing
        // from the AutoMapper profile is not sent.
        var mapCompanyToEditDTO = _mapper.Map<Accecia.Framework.Net.Core.Model.DTO.AppCompanyToEdit>(company);

        // The server returns the saved company id, which may be null.
        var result = await PostAsync<int?>(
                Accecia.Framework.Net.Core.Routes.Combine("company", "companyedit"),
                mapCompanyToEditDTO);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier edit Company: {result.ErrorMessage}");
        }
        return result;
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Accecia.Framework.Net.Core.Model.Enums.DeleteResult?>> CompanyDeleteAsync(int companyId)
    {

        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "companydelete");

        // The company id is wrapped in a DeleteRequest and posted; the server answers with a
        // nullable DeleteResult describing the outcome.
        var deleteRequest = new DeleteRequest(companyId);
        var result = await PostAsync<DeleteResult?>(route, deleteRequest);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier delete Company: {result.ErrorMessage}");
        }

        return result;
    }

    #region CompanyReport — module génération rapports

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<List<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit>>> CompanyReports_SearchAsync(
        Accecia.Framework.Net.Core.Model.Service.CompanyReportSearchRequest request,
        CancellationToken cancelToken = default)
    {
        var result = await PostAsync<List<Accecia.Framework.Net.Core.Model.DTO.AppCompanyReportToList>>(
            Accecia.Framework.Net.Core.Routes.Combine("company", "companyreportssearch"),
            request,
            cancelToken);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReports_SearchAsync : {result.ErrorMessage}");
            // The failure is rebuilt for the screen list type because the server type cannot be
            // returned as is; a null error message becomes an empty string and the status code is
            // kept.
            return Accecia.Framework.Net.UI.Core.Model.ApiResult<List<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit>>.Failure(result.ErrorMessage ?? string.Empty, result.StatusCode);
        }

        // A successful call with no data maps to an empty list, so callers never receive a null
        // list on success.
        var mapped = _mapper.Map<List<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit>>(
            result.Data ?? new List<Accecia.Framework.Net.Core.Model.DTO.AppCompanyReportToList>());
        return Accecia.Framework.Net.UI.Core.Model.ApiResult<List<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit>>.Ok(mapped);
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit>> CompanyReport_GetForEditAsync(
        int companyId,
        short reportType)
    {
        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "companyreportgetforedit");
        // A report setting is identified by both companyId and reportType; both must be sent.
        var result = await GetAsync<Accecia.Framework.Net.Core.Model.DTO.AppCompanyReportToEdit>(
            route,
            new Dictionary<string, object>
            {
                { "companyId", companyId },
                { "reportType", reportType }
            });

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReport_GetForEditAsync (companyId={companyId}, type={reportType}) : {result.ErrorMessage}");
        }

        return result.MapTo<Accecia.Framework.Net.Core.Model.DTO.AppCompanyReportToEdit, AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit>(_mapper);
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Accecia.Framework.Net.Core.Model.Enums.DeleteResult?>> CompanyReport_DeleteAsync(
        int companyId,
        short reportType)
    {
        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "companyreportdelete");
        // Deletion of a report setting is sent as a GET with companyId and reportType as query
        // values, whereas company deletion posts a DeleteRequest body.
        var result = await GetAsync<Accecia.Framework.Net.Core.Model.Enums.DeleteResult?>(
            route,
            new Dictionary<string, object>
            {
                { "companyId", companyId },
                { "reportType", reportType }
            });

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReport_DeleteAsync (companyId={companyId}, type={reportType}) : {result.ErrorMessage}");
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<bool>> CompanyReport_EditAsync(
        AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyReportToEdit report)
    {
        // The screen model is mapped to the server type before posting; the server answers with a
        // bool.
        var dto = _mapper.Map<Accecia.Framework.Net.Core.Model.DTO.AppCompanyReportToEdit>(report);
        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "companyreportedit");
        var result = await PostAsync<bool>(route, dto);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReport_EditAsync : {result.ErrorMessage}");
        }

        return result;
    }

    #endregion
    #endregion
}
