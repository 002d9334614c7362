/*
 * Wraps the ERP server's HTTP routes for the UI: each call builds its route with Routes.Combine
 * from a controller segment and an action segment, then sends it with the inherited GetAsync,
 * PostAsync, UploadAsync or DownloadAsync helpers. Edit methods convert between the UI-side B*
 * models and the shared DTOs through the _mapper instance in both directions. Most methods log a
 * warning when the ApiResult is not successful and still return it, so callers decide how to
 * react. Article_AddFileAsync chains upload, AppFile_SaveAsync and Article_LinkFileAsync in that
 * order, because each step needs the output of the one before.
 */
using System.Diagnostics;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AutoMapper;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using DTOAppCompanyEbpConfig = AlteRo.ERP.Shared.Model.AppCompanyEbpConfig;
using DTOAppCompanyToEdit = Accecia.Framework.Net.Core.Model.DTO.AppCompanyToEdit;
using DTOArticleFamilyToEdit = AlteRo.ERP.Shared.Model.ArticleFamilyToEdit;
using DTOArticleFamilyToList = AlteRo.ERP.Shared.Model.ArticleFamilyToList;
using DTOArticleToEdit = AlteRo.ERP.Shared.Model.ArticleToEdit;
using DTOContractToEdit = AlteRo.ERP.Shared.Model.ContractToEdit;

namespace AlteRo.ERP.UI.Shared.Services;

public partial class ERPService : FileService<BAuthenticatedUser>, IERPService, IFileService
{
    /// <summary>
    /// Downloads the file into the system temp folder under a readable name, then hands it to the
    /// operating system shell to open. With appFileId 42, no name and ".pdf", the path becomes
    /// "&lt;temp&gt;/erp_42.pdf". The file is left in place afterwards because the launched
    /// application reads it after this method returns. Any failure is logged and swallowed, so the
    /// caller gets no error signal.
    /// </summary>
    public async Task DownloadAndOpenFileAsync(int appFileId, string fileName = "", string extension = ".pdf")
    {
        // Empty or whitespace-only names fall back to a name built from the id.
        if (string.IsNullOrWhiteSpace(fileName))
            fileName = $"erp_{appFileId}";

        // Runs after the fallback, so a generated name goes through the same cleaning helper as
        // one the caller supplied.
        fileName = FileHelper.CleanFileSystemCaracters(fileName);

        // Removes every leading dot, so both ".pdf" and "..pdf" become "pdf". The interpolation
        // below then adds exactly one dot.
        while (extension.StartsWith('.'))
            extension = extension.TrimStart('.');

        // Construction du chemin de destination
        string tempPath = Path.Combine(Path.GetTempPath(), $"{fileName}.{extension}");

        try
        {
            // The second argument is passed as false, as in AppFile_DownloadByIdAsync.
            await DownloadAsync(appFileId, false, tempPath);
            // UseShellExecute must be true for Process.Start to open a document path with the
            // application associated with its extension. Without it, the path would be started as
            // an executable.
            ProcessStartInfo info = new ProcessStartInfo(tempPath) { UseShellExecute = true };
            Process.Start(info);
        }
        catch (Exception ex)
        {
            // Logged at Error level, unlike the Warn used for business failures elsewhere in this
            // class.
            _logger.Error(ex, $"Erreur de téléchargement et d'ouverture du fichier {appFileId} : {ex.Message}");
        }
    }

    // ══════════════════════════════════════════════════════════════════════════
    // AppFile
    // ══════════════════════════════════════════════════════════════════════════


    public async Task<ApiResult<byte[]>> AppFile_DownloadByIdAsync(int appFileId)
    {
        // The "N" format gives 32 hex digits with no hyphens. A fresh GUID per call keeps
        // concurrent downloads from sharing a temp file.
        string tempPath = Path.Combine(Path.GetTempPath(), $"download_{Guid.NewGuid():N}.tmp");
        try
        {
            await DownloadAsync(appFileId, false, tempPath);
            // DownloadAsync returns nothing that is checked here, so the presence of the file is
            // the only success test. A missing file is reported as 404.
            if (File.Exists(tempPath))
            {
                byte[] bytes = await File.ReadAllBytesAsync(tempPath);
                // Deleted right after reading so the bytes are held only in memory. The finally
                // block repeats the delete for the exception paths.
                File.Delete(tempPath);
                return ApiResult<byte[]>.Ok(bytes);
            }
            return ApiResult<byte[]>.Failure("Fichier téléchargé introuvable.", 404);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Erreur de téléchargement du fichier {appFileId} : {ex.Message}");
            // Any exception, including one from reading or deleting, becomes a 500 failure
            // carrying the exception message.
            return ApiResult<byte[]>.Failure(ex.Message, 500);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                // The cleanup error is swallowed so it cannot replace the result already chosen by
                // the try or catch block.
                try { File.Delete(tempPath); } catch { }
            }
        }
    }

    /// <summary>
    /// Registers an uploaded temporary file on the server and reduces the response to its
    /// AppFileId. A successful call with null Data is also turned into a failure, keeping the
    /// server's status code and falling back to a default message.
    /// </summary>
    public async Task<ApiResult<int?>> AppFile_SaveAsync(AppFile_SaveRequest request)
    {
        ApiResult<AppFile_SaveResponse> result = await PostAsync<AppFile_SaveResponse>(Routes.Combine("filecontroller", "appfilesave"), request);
        if (result is { IsSuccess: true, Data: not null })
        {
            return ApiResult<int?>.Ok(result.Data.AppFileId);
        }
        return ApiResult<int?>.Failure(result.ErrorMessage ?? "Échec de l'enregistrement", result.StatusCode);
    }

    #region Article
    // ══════════════════════════════════════════════════════════════════════════
    // Article
    // ══════════════════════════════════════════════════════════════════════════

    public async Task<ApiResult<ArticleSearchResponse?>> Article_SearchAsync(ArticleSearchRequest request, CancellationToken cancelToken = default)
    {
        // The cancellation token is forwarded to the request. The result is returned unchanged;
        // the failure branch only logs.
        ApiResult<ArticleSearchResponse?> result = await PostAsync<ArticleSearchResponse>(Routes.Combine("articlecontroller", "articlesearch"), request, cancelToken);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Article_SearchAsync : {result.ErrorMessage}");
        }
        return result;
    }

    /// <summary>
    /// Sends articleId as a request parameter. The DTO payload is then converted to BArticleToEdit
    /// through _mapper. MapTo is called on failed results as well, so the caller always receives
    /// the converted result type.
    /// </summary>
    public async Task<ApiResult<BArticleToEdit?>> Article_GetForEditAsync(int articleId)
    {
        ApiResult<DTOArticleToEdit?> apiResult = await GetAsync<DTOArticleToEdit>(Routes.Combine("articlecontroller", "articlegetforedit"), new() { { "articleId", articleId } });
        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec métier Article_GetForEditAsync (id={articleId}) : {apiResult.ErrorMessage}");
        }
        return apiResult.MapTo<DTOArticleToEdit, BArticleToEdit>(_mapper);
    }

    public async Task<ApiResult<int?>> Article_EditAsync(BArticleToEdit article)
    {
        // The UI model is mapped to the shared DTO before sending, because the server route takes
        // the DTO shape.
        DTOArticleToEdit dto = _mapper.Map<DTOArticleToEdit>(article);
        ApiResult<int?> apiResult = await PostAsync<int?>(Routes.Combine("articlecontroller", "articleedit"), dto);
        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec métier Article_EditAsync : {apiResult.ErrorMessage}");
        }
        return apiResult;
    }

    public async Task<ApiResult<bool>> Article_LinkFileAsync(int articleId, int appFileId)
    {
        // The body is an anonymous object whose property names, articleId and appFileId, are what
        // the route receives.
        ApiResult<bool> result = await PostAsync<bool>(Routes.Combine("articlecontroller", "articlelinkfile"), new { articleId, appFileId });
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Article_LinkFileAsync : {result.ErrorMessage}");
        }
        return result;
    }

    public async Task<ApiResult<bool>> Article_UnlinkFileAsync(int articleId, int appFileId)
    {
        // Same body shape as the link call, sent to the unlink action.
        ApiResult<bool> result = await PostAsync<bool>(Routes.Combine("articlecontroller", "articleunlinkfile"), new { articleId, appFileId });
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Article_UnlinkFileAsync : {result.ErrorMessage}");
        }
        return result;
    }
    
    /// <summary>
    /// Three steps in order: upload the local file, register it with AppFile_SaveAsync, then link
    /// the new id to the article. The first failing step stops the chain and returns its message
    /// and status code. If only the link fails, the saved file record remains, and its id appears
    /// only in the warning.
    /// </summary>
    public async Task<ApiResult<int?>> Article_AddFileAsync(int articleId, string localFilePath)
    {
        ApiResult<FileUploadResponse?> uploadResult = await UploadAsync(localFilePath);
        if (!uploadResult.IsSuccess || uploadResult.Data is null)
        {
            _logger.Warn($"Échec upload fichier pour article {articleId} : {uploadResult.ErrorMessage}");
            return ApiResult<int?>.Failure(uploadResult.ErrorMessage ?? "Erreur lors de l'upload.", uploadResult.StatusCode);
        }

        // The temp GUID and hash come from the upload response. Path.GetFileName drops the
        // directory, so "C:\docs\plan.pdf" is stored as "plan.pdf".
        AppFile_SaveRequest saveRequest = new()
        {
            TempFileGUID = uploadResult.Data.FileGUID,
            OriginalFileName = Path.GetFileName(localFilePath),
            FileHash = uploadResult.Data.FileHash,
        };

        ApiResult<int?> saveResult = await AppFile_SaveAsync(saveRequest);
        if (!saveResult.IsSuccess || saveResult.Data is null)
        {
            _logger.Warn($"Échec enregistrement fichier pour article {articleId} : {saveResult.ErrorMessage}");
            return ApiResult<int?>.Failure(saveResult.ErrorMessage ?? "Erreur lors de l'enregistrement du fichier.", saveResult.StatusCode);
        }

        // Data is non-null here because of the check above.
        int newFileId = saveResult.Data.Value;

        ApiResult<bool> linkResult = await Article_LinkFileAsync(articleId, newFileId);
        if (!linkResult.IsSuccess)
        {
            _logger.Warn($"Fichier uploadé (id={newFileId}) mais liaison article {articleId} échouée : {linkResult.ErrorMessage}");
            return ApiResult<int?>.Failure(linkResult.ErrorMessage ?? "Erreur lors de la liaison du fichier.", linkResult.StatusCode);
        }

        // Success returns the id of the newly saved file, not the article id.
        return ApiResult<int?>.Ok(newFileId);
    }
    #endregion
    
    #region Famille article

    public async Task<ApiResult<IEnumerable<DTOArticleFamilyToList>?>> ArticleFamily_SearchAsync(int companyId)
    {
        // Lists the families of a single company, passed as the companyId request parameter.
        ApiResult<IEnumerable<DTOArticleFamilyToList>> result = await GetAsync<IEnumerable<DTOArticleFamilyToList>>(Routes.Combine("articlecontroller", "articlefamilysearch"), new() { { "companyId", companyId } });
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier ArticleFamily_SearchAsync (companyId={companyId}) : {result.ErrorMessage}");
        }
        return result;
    }

    public async Task<ApiResult<BFamilleArticleToEdit?>> ArticleFamily_GetForEditAsync(int id)
    {
        // The parameter is named "id", unlike the articleId and contractId names used by the other
        // GetForEdit calls.
        ApiResult<DTOArticleFamilyToEdit?> result = await GetAsync<DTOArticleFamilyToEdit>(Routes.Combine("articlecontroller", "articlefamilygetforedit"), new() { { "id", id } });
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier ArticleFamily_GetForEditAsync (id={id}) : {result.ErrorMessage}");
        }
        return result.MapTo<DTOArticleFamilyToEdit, BFamilleArticleToEdit>(_mapper);
    }

    public async Task<ApiResult<int?>> ArticleFamily_EditAsync(BFamilleArticleToEdit family)
    {
        // Mapped to the DTO before posting, as in Article_EditAsync.
        DTOArticleFamilyToEdit dto = _mapper.Map<DTOArticleFamilyToEdit>(family);
        ApiResult<int?> result = await PostAsync<int?>(Routes.Combine("articlecontroller", "articlefamilyedit"), dto);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier ArticleFamily_EditAsync : {result.ErrorMessage}");
        }
        return result;
    }
    #endregion

    #region Companies

    public async Task<ApiResult<CompanySearchResponse>> Companies_SearchAsync(CompanySearchRequest searchRequest, CancellationToken cancelToken = default)
    {
        // This group's routes use the "company" segment rather than the "...controller" form used
        // for articles and contracts.
        ApiResult<CompanySearchResponse?> apiResult = await PostAsync<CompanySearchResponse>(Routes.Combine("company", "companiessearch"), searchRequest, cancelToken);
        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec métier recherche Companies: {apiResult.ErrorMessage}");
        }
        return apiResult;
    }

    public async Task<ApiResult<BAppCompanyToEdit>> Company_GetForEditAsync(int companyId)
    {
        // The DTO here is the framework's AppCompanyToEdit, not a type from the ERP shared model.
        ApiResult<DTOAppCompanyToEdit?> apiResult = await GetAsync<DTOAppCompanyToEdit>(Routes.Combine("company", "companygetforedit"), new() { { "companyId", companyId } });
        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec métier lecture Company: {apiResult.ErrorMessage}");
        }
        return apiResult.MapTo<DTOAppCompanyToEdit, BAppCompanyToEdit>(_mapper);
    }

    public async Task<ApiResult<int?>> Company_EditAsync(BAppCompanyToEdit company)
    {
        DTOAppCompanyToEdit dto = _mapper.Map<DTOAppCompanyToEdit>(company);
        ApiResult<int?> apiResult = await PostAsync<int?>(Routes.Combine("company", "companyedit"), dto);
        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec métier edit Company: {apiResult.ErrorMessage}");
        }
        return apiResult;
    }

    /// <summary>
    /// Reads the EBP configuration of one company and maps it to the UI model, keeping nullable
    /// type arguments on both sides.
    /// </summary>
    public async Task<ApiResult<BAppCompanyEbpConfig>> Company_GetEbpConfigAsync(int companyId)
    {
        string route = Routes.Combine("company", "getebpconfig");
        ApiResult<DTOAppCompanyEbpConfig?> result = await GetAsync<DTOAppCompanyEbpConfig>(route, new() { { "companyId", companyId } });
        // The null check on result is also carried into the log line through result?.ErrorMessage.
        if (result == null || !result.IsSuccess)
        {
            // Trim removes the trailing space left when ErrorMessage is null.
            _logger.Warn($"Aucune configuration EBP trouvée pour la société {companyId} ou erreur serveur. {result?.ErrorMessage}".Trim());
        }
        return result.MapTo<DTOAppCompanyEbpConfig?, BAppCompanyEbpConfig?>(_mapper);
    }

    public async Task<ApiResult<int?>> Company_SaveEbpConfigAsync(BAppCompanyEbpConfig config)
    {
        // Mapped from the UI model to the shared DTO before posting to saveebpconfig.
        DTOAppCompanyEbpConfig dto = _mapper.Map<DTOAppCompanyEbpConfig>(config);
        ApiResult<int?> result = await PostAsync<int?>(Routes.Combine("company", "saveebpconfig"), dto);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Company_SaveEbpConfigAsync : {result.ErrorMessage}");
        }
        return result;
    }
    #endregion
    #region Contrat

    public async Task<ApiResult<ContractSearchResponse>> Contract_SearchAsync(ContractSearchRequest request, CancellationToken cancelToken = default)
    {
        // The cancellation token is forwarded, as in the other search methods.
        ApiResult<ContractSearchResponse?> result = await PostAsync<ContractSearchResponse>(Routes.Combine("contractcontroller", "contractsearch"), request, cancelToken);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Contract_SearchAsync : {result.ErrorMessage}");
        }
        return result;
    }

    public async Task<ApiResult<BContractToEdit?>> Contract_GetForEditAsync(int contractId)
    {
        // Sends contractId as a request parameter and maps the DTO to BContractToEdit, even when
        // the call failed.
        ApiResult<DTOContractToEdit?> result = await GetAsync<DTOContractToEdit>(Routes.Combine("contractcontroller", "contractgetforedit"), new() { { "contractId", contractId } });
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Contract_GetForEditAsync (id={contractId}) : {result.ErrorMessage}");
        }
        return result.MapTo<DTOContractToEdit, BContractToEdit>(_mapper);
    }

    public async Task<ApiResult<int?>> Contract_EditAsync(BContractToEdit contract)
    {
        // Mapped to the DTO before posting, as in the other Edit methods.
        DTOContractToEdit dto = _mapper.Map<DTOContractToEdit>(contract);
        ApiResult<int?> result = await PostAsync<int?>(Routes.Combine("contractcontroller", "contractedit"), dto);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Contract_EditAsync : {result.ErrorMessage}");
        }
        return result;
    }
    
    #endregion


        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<DeleteResult?>> Article_DeleteAsync(int articleId)
        {
            // Deletion is a POST whose body is a DeleteRequest wrapping the id. The outcome is a
            // nullable DeleteResult returned unchanged to the caller.
            var result = await PostAsync<DeleteResult?>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articledelete"),
                new Accecia.Framework.Net.Core.Model.Service.DeleteRequest(articleId)
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_DeleteAsync (id={articleId}) : {result.ErrorMessage}");

            return result;
        }


		/// <summary>
		/// Supprime une famille d'articles (ArticleFamily) via DeleteRequest.
		/// </summary>
		public async Task<ApiResult<DeleteResult?>> ArticleFamily_DeleteAsync(int id)
		{
			// Same DeleteRequest pattern as the article delete, sent to the articlefamilydelete
			// action.
			var result = await PostAsync<DeleteResult?>(Routes.Combine("articlecontroller", "articlefamilydelete"), new DeleteRequest(id));
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier ArticleFamily_DeleteAsync (id={id}) : {result.ErrorMessage}");
			}
			return result;
		}


        /// <summary>
        /// Supprime un contrat 
        /// </summary>
        public async Task<ApiResult<DeleteResult?>> Contract_DeleteAsync(int contractId)
        {
            // Posts a DeleteRequest wrapping the contract id to the contractdelete action.
            var result = await PostAsync<DeleteResult?>(
                Routes.Combine("contractcontroller", "contractdelete"),
                new DeleteRequest(contractId)
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contract_DeleteAsync)} (id={contractId}) : {result.ErrorMessage}");

            return result;
        }


    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Accecia.Framework.Net.Core.Model.Enums.DeleteResult?>> Company_DeleteAsync(int companyId)
    {

        // Follows the "company" route segment used by the other company calls.
        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "companydelete");

        var deleteRequest = new DeleteRequest(companyId);
        // The route and request are built into locals first, then posted the same way as the other
        // deletes.
        var result = await PostAsync<DeleteResult?>(route, deleteRequest);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier delete Company: {result.ErrorMessage}");
        }

        return result;
    }
}
