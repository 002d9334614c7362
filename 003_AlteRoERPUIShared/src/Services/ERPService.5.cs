using Accecia.Framework.Net.Core.Model.Enums;
using AutoMapper;
using AlteRo.ERP.UI.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Shared.Services
{
    /// <summary>
    /// Service representant le lien vers le serveur
    /// </summary>
    public partial class ERPService()
        : Accecia.Framework.Net.UI.Core.Services.FileService<Model.BAuthenticatedUser>
        (),
        IERPService
    {
        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Model.ToEdit.BFamilleArticleToEdit?>> ArticleFamily_GetForEditAsync(int id)
        {
            // The query key "id" has to match the parameter name the server expects for this
            // route; renaming the method argument does not change it.
            var result = await GetAsync<AlteRo.ERP.Shared.Model.ArticleFamilyToEdit>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articlefamilygetforedit"),
                new Dictionary<string, object?> { { "id", id } }
            );

            // Business failures are logged as warnings and returned, not thrown, so every caller
            // has to check IsSuccess itself.
            if (!result.IsSuccess)
                _logger.Warn($"Échec métier ArticleFamily_GetForEditAsync (id={id}) : {result.ErrorMessage}");

            // The server type is mapped to the UI edit model here, so the caller receives the
            // client-side type whether the call succeeded or failed; the failure is carried
            // through rather than thrown.
            return result.MapTo<AlteRo.ERP.Shared.Model.ArticleFamilyToEdit, Model.ToEdit.BFamilleArticleToEdit>(_mapper);
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<AlteRo.ERP.Shared.Model.Service.ArticleSearchResponse?>> Article_SearchAsync(AlteRo.ERP.Shared.Model.Service.ArticleSearchRequest request, CancellationToken cancelToken = default)
        {
            // The cancellation token is passed on so that a caller can abandon a search that has
            // been superseded; calls without a token run to completion.
            var result = await PostAsync<AlteRo.ERP.Shared.Model.Service.ArticleSearchResponse>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articlesearch"),
                request,
                cancelToken
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_SearchAsync : {result.ErrorMessage}");

            return result;
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Model.ToEdit.BArticleToEdit?>> Article_GetForEditAsync(int articleId)
        {
            // The query key here is "articleId", not "id" as in the family lookup; each route
            // binds its own name.
            var result = await GetAsync<AlteRo.ERP.Shared.Model.ArticleToEdit>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articlegetforedit"),
                new Dictionary<string, object?> { { "articleId", articleId } }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_GetForEditAsync (id={articleId}) : {result.ErrorMessage}");

            return result.MapTo<AlteRo.ERP.Shared.Model.ArticleToEdit, Model.ToEdit.BArticleToEdit>(_mapper);
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<int?>> Article_EditAsync(Model.ToEdit.BArticleToEdit article)
        {
            // The UI edit model is mapped back to the shared server type before sending, so fields
            // without a mapping are not transmitted.
            var mappedToUpdate = _mapper.Map<AlteRo.ERP.Shared.Model.ArticleToEdit>(article);

            var result = await PostAsync<int?>(
                    Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articleedit"),
                    mappedToUpdate
                );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_EditAsync : {result.ErrorMessage}");

            return result;
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<DeleteResult?>> Article_DeleteAsync(int articleId)
        {
            // The article identifier is wrapped in a DeleteRequest rather than sent as a bare
            // value.
            var result = await PostAsync<DeleteResult?>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articledelete"),
                new Accecia.Framework.Net.Core.Model.Service.DeleteRequest(articleId)
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_DeleteAsync (id={articleId}) : {result.ErrorMessage}");

            return result;
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<bool>> Article_LinkFileAsync(int articleId, int appFileId)
        {
            // The anonymous object is serialized with the property names articleId and appFileId,
            // so renaming the parameters changes the request body the server reads.
            var result = await PostAsync<bool>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articlelinkfile"),
                new { articleId, appFileId }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_LinkFileAsync : {result.ErrorMessage}");

            return result;
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<bool>> Article_UnlinkFileAsync(int articleId, int appFileId)
        {
            // Same body shape as the link call: both identifiers are sent and only the route
            // differs.
            var result = await PostAsync<bool>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articleunlinkfile"),
                new { articleId, appFileId }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Article_UnlinkFileAsync : {result.ErrorMessage}");

            return result;
        }

        /// <summary>
        /// Families are listed by company, and the result is returned unmapped as the shared list
        /// type.
        /// </summary>
        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<IEnumerable<AlteRo.ERP.Shared.Model.ArticleFamilyToList>?>> ArticleFamily_SearchAsync(int companyId)
        {
            var result = await GetAsync<IEnumerable<AlteRo.ERP.Shared.Model.ArticleFamilyToList>>
            (
                Accecia.Framework.Net.Core.Routes.Combine("articlecontroller", "articlefamilysearch"),
                new Dictionary<string, object?> { { "companyId", companyId } }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier ArticleFamily_SearchAsync (companyId={companyId}) : {result.ErrorMessage}");

            return result;
        }

        public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Accecia.Framework.Net.Core.Model.Service.CompanySearchResponse?>> Company_SearchAsync(Accecia.Framework.Net.Core.Model.Service.CompanySearchRequest searchRequest, CancellationToken cancelToken = default)
        {
            var result = await PostAsync<Accecia.Framework.Net.Core.Model.Service.CompanySearchResponse>
            (
                Accecia.Framework.Net.Core.Routes.Combine("company", "companiessearch"),
                searchRequest,
                cancelToken
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier recherche Companies: {result.ErrorMessage}");

            return result;
        }
    }
}
