using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Json;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.Core.Routing;
using Accecia.Framework.Net.UI.Core.Client;
using Accecia.Framework.Net.UI.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Microsoft.Extensions.Logging;
using AutoMapper;
using Microsoft.Extensions.Options;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Shared.Services;

/// <summary>
///     Service de gestion des appels vers l'API principale du serveur ERP (gestion des comptes utilisateurs)
/// </summary>
/// <param name="httpClient"></param>
/// <param name="logger"></param>
/// <param name="mapper"></param>
public partial class ERPService(
    HttpClient httpClient,
    IAccessTokenProvider tokenProvider,
    IGenericLoggerService logger,
    IMapper mapper)
    : FileService<BAuthenticatedUser>(httpClient, tokenProvider, logger, mapper), IERPService
{
    #region UserGroups

    /// <summary>
    /// Appelle lapi pour la recherche de groupes utilisateur.
    /// </summary>
    /// <param name="searchRequest"></param>
    /// <param name="cancelToken"></param>
    /// <returns></returns>
    public async Task<ApiResult<UserGroupSearchResponse>> UserGroupSearchAsync(UserGroupSearchRequest searchRequest,
        CancellationToken cancelToken)
    {
        var response = await PostAsync<UserGroupSearchResponse>(Routes.Combine("usergroup", "usergroupssearch"),
            searchRequest, cancelToken);

        // A failed call is only logged; the response is still returned unchanged, so callers must
        // check IsSuccess themselves.
        if (!response.IsSuccess) _logger.Warn($"Échec métier recherche UserGroups: {response.ErrorMessage}");

        return response;
    }

    /// <inheritdoc />
    public async Task<ApiResult<BAppUserGroupToEdit>> UserGroupGetForEditAsync(int userGroupId)
    {
        // The key must match the query parameter name the server expects; the id is sent as is,
        // with no check for zero or negative values.
        var parameters = new Dictionary<string, object>
        {
            ["userGroupId"] = userGroupId
        };
        // The server returns the wire model AppUserGroupToEdit, which MapTo converts to the screen
        // model BAppUserGroupToEdit while keeping the success flag and error message of the
        // original result.
        var response = await GetAsync<AppUserGroupToEdit>(
            Routes.Combine("usergroup", "usergroupgetforedit"), parameters);

        if (!response.IsSuccess) _logger.Warn($"Échec métier lecture UserGroup: {response.ErrorMessage}");

        // we don't want to use cancelToken because mapping must be done
        return response.MapTo<AppUserGroupToEdit, BAppUserGroupToEdit>(_mapper);
    }

    /// <inheritdoc />
    public async Task<ApiResult<int?>> UserGroupEditAsync(BAppUserGroupToEdit userGroup)
    {
        // The screen model is mapped back to the wire model before posting, so any field without
        // an AutoMapper mapping is not sent to the server.
        var editDto = _mapper.Map<AppUserGroupToEdit>(userGroup);
        // The nullable int returned on success is read from the server response; it can be null
        // even when the call succeeds.
        var response = await PostAsync<int?>(Routes.Combine("usergroup", "usergroupedit"), editDto);

        if (!response.IsSuccess) _logger.Warn($"Échec métier edit UserGroup: {response.ErrorMessage}");

        return response;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> UserGroupDeleteAsync(int userGroupId)
    {
        // Deletion goes through a POST with a DeleteRequest body instead of an HTTP DELETE,
        // matching the server route.
        var response =
            await PostAsync<DeleteResult?>(Routes.Combine("usergroup", "usergroupdelete"),
                new DeleteRequest(userGroupId));

        if (!response.IsSuccess) _logger.Warn($"Échec métier delete UserGroup: {response.ErrorMessage}");

        return response;
    }

    #endregion

    #region Users

    /// <summary>
    /// Appelle lapi pour la recherche d'utilisateurs.
    /// </summary>
    /// <param name="searchRequest"></param>
    /// <param name="cancelToken"></param>
    /// <returns></returns>
    public async Task<ApiResult<UserSearchResponse>> UserSearchAsync(UserSearchRequest searchRequest,
        CancellationToken cancelToken)
    {
        // User routes come from CoreRoutes, while the group routes above use literal segments.
        var response = await PostAsync<UserSearchResponse>(
            Routes.Combine(CoreRoutes.Controller_User, CoreRoutes.SearchUsers),
            searchRequest, cancelToken);

        if (!response.IsSuccess) _logger.Warn($"Échec métier recherche UserGroups: {response.ErrorMessage}");

        return response;
    }

    /// <summary>
    /// Appelle lapi pour la recherche d'utilisateurs dans le LDAP.
    /// </summary>
    /// <param name="searchRequest">Contient le username </param>
    /// <param name="cancelToken"></param>
    /// <returns></returns>
    public async Task<List<BUserLdap>> UserLdapSearchAsync(LdapUsersSearchRequest searchRequest,
        CancellationToken cancelToken)
    {
        // Unlike the other methods, this one returns the mapped list rather than an ApiResult, so
        // callers cannot see whether the directory search failed; the status code is logged here
        // for that reason.
        var response = await PostAsync<List<Accecia.Framework.Net.Core.Model.LDAP.UserLdap>>(
            Routes.Combine("usercontroller", "user/ldapuserssearch"), searchRequest, cancelToken);

        if (!response.IsSuccess)
            _logger.Warn($"Échec de la recherche LDAP : {response.ErrorMessage} (Code: {response.StatusCode})");

        // 3. Retour des données
        return _mapper.Map<List<BUserLdap>>(response.Data);
    }

    /// <inheritdoc />
    public async Task<ApiResult<BAppUserToEdit>> UserGetForEditAsync(int userId)
    {
        var parameters = new Dictionary<string, object>
        {
            ["userId"] = userId
        };
        // Same pattern as the group read: fetch the AppUserToEdit wire model, then convert it to
        // BAppUserToEdit through MapTo so failures still reach the caller inside the ApiResult.
        var response = await GetAsync<AppUserToEdit>(
            Routes.Combine("usercontroller", "usergetforedit"), parameters);

        if (!response.IsSuccess) _logger.Warn($"Échec métier lecture User: {response.ErrorMessage}");

        // we don't want to use cancelToken because mapping must be done
        return response.MapTo<AppUserToEdit, BAppUserToEdit>(_mapper);
    }

    /// <inheritdoc />
    public async Task<ApiResult<int?>> UserEditAsync(BAppUserToEdit user)
    {
        // As for groups, only what the AutoMapper profile maps from BAppUserToEdit reaches the
        // server.
        var editDto = _mapper.Map<AppUserToEdit>(user);
        var response = await PostAsync<int?>(Routes.Combine("usercontroller", "useredit"), editDto);

        if (!response.IsSuccess) _logger.Warn($"Échec métier edit User: {response.ErrorMessage}");

        return response;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> UserDeleteAsync(int userId)
    {
        var response =
            await PostAsync<DeleteResult?>(Routes.Combine("usercontroller", "userdelete"),
                new DeleteRequest(userId));

        if (!response.IsSuccess) _logger.Warn($"Échec métier delete User: {response.ErrorMessage}");

        return response;
    }

    #endregion
}
