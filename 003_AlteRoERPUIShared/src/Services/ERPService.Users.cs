/*
 * Wraps the server API for Relance parameters, company reports, users, user groups, LDAP user
 * search and password changes. Most methods follow one path: map the UI-side B-model to its DTO
 * with _mapper, build a route with Routes.Combine, call PostAsync or GetAsync, log a warning if
 * IsSuccess is false, and return the ApiResult unchanged or converted with MapTo. Failures are
 * logged but not thrown, so callers must check IsSuccess themselves. Security_GetUserRightsAsync
 * and User_LdapSearchAsync return only the Data payload. The two password methods first fetch an
 * RSA public key over _http, encrypt the secrets locally, and reduce the outcome to a bool.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;

namespace AlteRo.ERP.UI.Shared.Services;

/// <summary>
/// Service ERP métier - Appels API (UI.Shared)
/// </summary>
public partial class ERPService
{
    #region 📡 API CONVENTIONNELLES (CRUD EDIT / GETALL)

    public async Task<ApiResult<int?>> Relance_EditAsync(BRelanceToEdit relance)
    {
        // The UI model is mapped to the RelanceToEdit DTO before posting. The server's int? answer
        // is returned untouched, and a failure is only logged.
        var request = _mapper.Map<RelanceToEdit>(relance);
        var result = await PostAsync<int?>(Routes.Combine("relancecontroller", "relanceedit"), request);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec Relance_EditAsync : {result.ErrorMessage}");
        }

        return result;
    }

    public async Task<ApiResult<List<BRelanceParametresToEdit>>> RelanceParametres_GetAllAsync()
    {
        // An empty dictionary is passed because this route takes no query parameters.
        var apiResult = await GetAsync<List<RelanceParametresToEdit>>(Routes.Combine("relancecontroller", "relanceparametresgetall"), new Dictionary<string, object?>());
        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec RelanceParametres_GetAllAsync : {apiResult.ErrorMessage}");
        }

        // The result goes through MapTo whether or not the call succeeded, turning the DTO list
        // into BRelanceParametresToEdit items for the UI.
        return apiResult.MapTo<List<RelanceParametresToEdit>, List<BRelanceParametresToEdit>>(_mapper);
    }

    public async Task<ApiResult<int?>> RelanceParametres_EditAsync(BRelanceParametresToEdit parametres)
    {
        // Same flow as Relance_EditAsync: map to the DTO, post, log on failure, return the raw
        // result.
        var request = _mapper.Map<RelanceParametresToEdit>(parametres);
        var result = await PostAsync<int?>(Routes.Combine("relancecontroller", "relanceparametresedit"), request);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec RelanceParametres_EditAsync : {result.ErrorMessage}");
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> RelanceParametres_DeleteAsync(int relanceParametresId)
    {
        // The delete is sent as a POST whose body is a DeleteRequest wrapping the id. The
        // DeleteResult? from the server is handed back as is.
        var result = await PostAsync<DeleteResult?>(
            Routes.Combine("relancecontroller", "relanceparametresdelete"),
            new DeleteRequest(relanceParametresId));

        if (!result.IsSuccess)
            _logger.Warn($"Échec RelanceParametres_DeleteAsync : {result.ErrorMessage}");

        return result;
    }

    #endregion

    #region 📡 API CONVENTIONNELLES (ÉDITION ET SUPPRESSION UNITAIRES CLASSIQUES)

    /// <summary>
    /// Recherche et liste les rapports de société avec filtrage configuré.
    /// </summary>
    public async Task<ApiResult<List<BAppCompanyReportToEdit>>> CompanyReports_SearchAsync(CompanyReportSearchRequest request, CancellationToken cancelToken = default)
    {
        // The server answers with AppCompanyReportToList items, which are mapped to
        // BAppCompanyReportToEdit below rather than returned directly. The cancel token reaches
        // the HTTP call.
        var result = await PostAsync<List<AppCompanyReportToList>>(Routes.Combine("company", "companyreportssearch"), request, cancelToken);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReports_SearchAsync : {result.ErrorMessage}");
            // The result's generic type changes from the DTO list to the B-model list, so a new
            // failed result is built. It carries the error message, with an empty string when it
            // is null, and the original status code.
            return ApiResult<List<BAppCompanyReportToEdit>>.Failure(result.ErrorMessage ?? string.Empty, result.StatusCode);
        }
        
        // A null Data is replaced by an empty list, so the mapper receives a list rather than null
        // on a successful call.
        return ApiResult<List<BAppCompanyReportToEdit>>.Ok(_mapper.Map<List<BAppCompanyReportToEdit>>(result.Data ?? new List<AppCompanyReportToList>()));
    }

    /// <summary>
    /// Récupère les informations détaillées d'un rapport ciblé.
    /// </summary>
    public async Task<ApiResult<BAppCompanyReportToEdit>> CompanyReport_GetForEditAsync(int companyId, short reportType)
    {
        // A report is addressed by the pair companyId and reportType, both sent as query
        // parameters, not by a single id.
        var result = await GetAsync<AppCompanyReportToEdit>(Routes.Combine("company", "companyreportgetforedit"), 
            new Dictionary<string, object?> { { "companyId", companyId }, { "reportType", reportType } });
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReport_GetForEditAsync (companyId={companyId}, type={reportType}) : {result.ErrorMessage}");
        }
        
        // MapTo is applied to successful and failed results alike, converting the DTO to
        // BAppCompanyReportToEdit.
        return result.MapTo<AppCompanyReportToEdit, BAppCompanyReportToEdit>(_mapper);
    }

    /// <summary>
    /// Enregistre les modifications ou la création d'un rapport société.
    /// </summary>
    public async Task<ApiResult<bool>> CompanyReport_EditAsync(BAppCompanyReportToEdit report)
    {
        // The B-model is mapped back to the AppCompanyReportToEdit DTO. Here the server answers
        // with a bool, not an id.
        var request = _mapper.Map<AppCompanyReportToEdit>(report);
        var result = await PostAsync<bool>(Routes.Combine("company", "companyreportedit"), request);
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier CompanyReport_EditAsync : {result.ErrorMessage}");
        }
        
        return result;
    }

    /// <inheritdoc />
    public async Task<Accecia.Framework.Net.UI.Core.Model.ApiResult<Accecia.Framework.Net.Core.Model.Enums.DeleteResult?>> CompanyReport_DeleteAsync(
        int companyId,
        short reportType)
    {
        var route = Accecia.Framework.Net.Core.Routes.Combine("company", "companyreportdelete");
        // Unlike the other deletes in this class, this one is a GET with the companyId/reportType
        // pair as query parameters, matching how CompanyReport_GetForEditAsync addresses a report,
        // instead of a posted DeleteRequest.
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

    #endregion

    #region 📡 Méthodes de sécurité

    public async Task<long?> Security_GetUserRightsAsync(int userId, int companyId)
    {
        // The rights come back as a long? value for one user within one company.
        var apiResult = await GetAsync<long?>(Routes.Combine("usercontroller", "usergetrights"), new Dictionary<string, object?>
        { 
            { "userId", userId }, 
            { "companyId", companyId } 
        });

        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec récupération droits utilisateur {userId} / société {companyId}: {apiResult.ErrorMessage}");
        }

        // Only Data reaches the caller. IsSuccess and the error message end up in the warning log,
        // not in the return value.
        return apiResult.Data;
    }

    public async Task<ApiResult<UserSearchResponse>> Users_Search(UserSearchRequest searchRequest, CancellationToken cancelToken)
    {
        // The UserSearchResponse is returned without mapping, and cancellation flows through to
        // PostAsync.
        var result = await PostAsync<UserSearchResponse>(Routes.Combine("usercontroller", "userssearch"), searchRequest, cancelToken);
        
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier recherche Users: {result.ErrorMessage}");
        }
        
        return result;
    }

    public async Task<ApiResult<BAppUserToEdit>> User_GetForEdit(int userId)
    {
        // The framework DTO is read by userId. Its type is written fully qualified in this method
        // and in User_Edit.
        var dtoResult = await GetAsync<Accecia.Framework.Net.Core.Model.DTO.AppUserToEdit>(Routes.Combine("usercontroller", "usergetforedit"),
            new Dictionary<string, object?> { { "userId", userId } });

        if (!dtoResult.IsSuccess)
        {
            _logger.Warn($"Échec métier lecture User: {dtoResult.ErrorMessage}");
        }
        
        // MapTo runs even when the read failed, converting the DTO to BAppUserToEdit.
        return dtoResult.MapTo<Accecia.Framework.Net.Core.Model.DTO.AppUserToEdit, BAppUserToEdit>(_mapper);
    }
    public async Task<ApiResult<int?>> User_Edit(BAppUserToEdit user)
    {
        // The UI user is mapped to the framework DTO and posted to useredit. The int? answer is
        // returned as is.
        var DTO = _mapper.Map<Accecia.Framework.Net.Core.Model.DTO.AppUserToEdit>(user);

        var t = await PostAsync<int?>(Routes.Combine("usercontroller", "useredit"), DTO);
        
        if (!t.IsSuccess)
        {
            _logger.Warn($"Échec métier edit User: {t.ErrorMessage}");
        }
        
        return t;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> User_Delete(int userId)
    {
        // The user id is wrapped in a DeleteRequest and posted, following the same pattern as the
        // other single-id deletes.
        var response =
            await PostAsync<DeleteResult?>(Routes.Combine("usercontroller", "userdelete"),
                new DeleteRequest(userId));

        if (!response.IsSuccess) _logger.Warn($"Échec métier delete User: {response.ErrorMessage}");

        return response;
    }
    #endregion
    

    /// <summary>
    /// Recherche des utilisateurs référencés sur l'Active Directory via l'API.
    /// </summary>
    /// <param name="searchRequest">DTO contenant les paramètres filtrés de l'indentification LDAP.</param>
    /// <param name="cancelToken">Jeton de gestion d'annulation de la requête web.</param>
    /// <returns>La liste typée des utilisateurs trouvés.</returns>
    public async Task<List<BUserLdap>> User_LdapSearchAsync(LdapUsersSearchRequest searchRequest, CancellationToken cancelToken)
    {
        // The route adds a "user/" segment before ldapuserssearch under usercontroller. The server
        // returns the framework's LDAP UserLdap type.
        var apiResult = await PostAsync<List<Accecia.Framework.Net.Core.Model.LDAP.UserLdap>>(
            Routes.Combine("usercontroller", "user/ldapuserssearch"),
            searchRequest,
            cancelToken);

        if (!apiResult.IsSuccess)
        {
            _logger.Warn($"Échec de la recherche LDAP : {apiResult.ErrorMessage} (Code: {apiResult.StatusCode})");
        }

        // Data is mapped even after a failure. The caller gets whatever the mapper yields and
        // never sees the status code, which only goes to the warning above.
        return _mapper.Map<List<BUserLdap>>(apiResult.Data);
    }

    /// <summary>
    /// Met à jour le mot de passe de l'utilisateur connecté en utilisant un transport cryptographique RSA bout-en-bout.
    /// </summary>
    /// <param name="oldPassword">Mot de passe actuel de l'utilisateur saisi en clair.</param>
    /// <param name="newPassword">Nouveau mot de passe saisi en clair.</param>
    /// <param name="cancelToken">Jeton d'annulation.</param>
    /// <returns>Succès ou non de la mise à jour.</returns>
    public async Task<bool> CurrentUser_UpdatePasswordAsync(string oldPassword, string newPassword, CancellationToken cancelToken)
    {
        // Only HttpRequestException is caught. Exceptions from JSON reading, from building the RSA
        // key or from encryption propagate to the caller.
        try
        {
            // The key is fetched fresh on each call, then used to encrypt both passwords before
            // they leave the client.
            _logger.Debug("Début de la séquence de récupération d'une clé RSA.");

            // 1. Récupération de la clé publique RSA depuis l'API
            string? publicRsaKeyRequest = await _http.GetFromJsonAsync<string>(Routes.Combine("security", "getrsakey"), cancelToken);

            // A null, empty or whitespace key stops the sequence with false before any password is
            // encrypted or sent.
            if (string.IsNullOrWhiteSpace(publicRsaKeyRequest))
            {
                _logger.Warn("Clé RSA non récupérée (serveur injoignable ou route erronée).");
                return false;
            }

            // 2. Construction de l'instance RSA à partir de la clé XML
            using var publicRsa = RSAHelper.BuildFromXmlString(publicRsaKeyRequest);

            // 3. Préparation et chiffrement du payload sur le poste de travail
            var request = new UpdatePasswordRequest()
            {
                OldPassword = RSAHelper.Encrypt<string>(publicRsa, oldPassword),
                NewPassword = RSAHelper.Encrypt<string>(publicRsa, newPassword),
                RsaXmlPublicKey = publicRsaKeyRequest
            };

            // 4. Envoi de la requête applicative
            var apiResult = await PostAsync<bool>(Routes.Combine("usercontroller", "currentuserupdatepassword"), request, cancelToken);

            // The result is false only when apiResult itself is null; otherwise Data is returned.
            // A failed post is not logged here, unlike in the ApiResult-returning methods.
            return apiResult?.Data ?? false;
        }
        catch (HttpRequestException webEx)
        {
            // A network failure during either the key fetch or the password post ends here. It is
            // logged with its exception and reported as false.
            _logger.Error(webEx, "Serveur API injoignable lors de l'authentification.");
            return false;
        }
    }

    /// <summary>
    /// Réinitialise directement le mot de passe d'un utilisateur sélectionné sans demander l'ancien secret.
    /// </summary>
    /// <param name="userId">Identifiant de l'utilisateur ciblé.</param>
    /// <param name="tempPassword">Mot de passe provisoire en clair à affecter.</param>
    /// <param name="cancelToken">Jeton d'annulation.</param>
    public async Task<bool> ResetPasswordForUser(int userId, string tempPassword, CancellationToken cancelToken)
    {
        // Same key-fetch and encrypt sequence as CurrentUser_UpdatePasswordAsync, but no old
        // password is involved: only the temporary password is encrypted, while UserId travels
        // unencrypted.
        try
        {
            _logger.Debug("Début de la séquence de récupération d'une clé RSA.");

            var publicRsaKeyRequest = await _http.GetFromJsonAsync<string>(Routes.Combine("security", "getrsakey"), cancelToken);

            // A missing or blank key returns false without posting the reset.
            if (string.IsNullOrWhiteSpace(publicRsaKeyRequest))
            {
                _logger.Warn("Clé RSA non récupérée (serveur injoignable ou route erronée).");
                return false;
            }

            using var publicRsa = RSAHelper.BuildFromXmlString(publicRsaKeyRequest);

            // The XML public key is sent together with the encrypted temporary password, in the
            // same way as the password update request.
            var request = new ResetPasswordRequest()
            {
                UserId = userId,
                TempPassword = RSAHelper.Encrypt<string>(publicRsa, tempPassword),
                RsaXmlPublicKey = publicRsaKeyRequest
            };

            // The reset is posted to resetpasswordforuser with the caller's cancel token.
            var apiResult = await PostAsync<bool>(Routes.Combine("usercontroller", "resetpasswordforuser"), request, cancelToken);

            // As in the update method, a non-null apiResult yields its Data with no IsSuccess
            // check or warning.
            return apiResult?.Data ?? false;
        }
        catch (HttpRequestException webEx)
        {
            // Connection errors from either HTTP call are logged and turned into false.
            _logger.Error(webEx, "Serveur API injoignable lors de l'authentification.");
            return false;
        }
    }
    #region UserGroups
    /// <summary>
    /// User groups follow the user methods one for one, against the usergroup controller instead of
    /// usercontroller.
    /// </summary>
    public async Task<ApiResult<UserGroupSearchResponse>> UserGroups_Search(UserGroupSearchRequest searchRequest, CancellationToken cancelToken)
    {
        var result = await PostAsync<UserGroupSearchResponse>(Routes.Combine("usergroup", "usergroupssearch"), searchRequest, cancelToken);
        
        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier recherche UserGroups: {result.ErrorMessage}");
        }
        
        return result;
    }

    public async Task<ApiResult<BAppUserGroupToEdit>> UserGroup_GetForEdit(int userGroupId)
    {
        // The group is read by userGroupId as the only query parameter.
        var dtoResult = await GetAsync<Accecia.Framework.Net.Core.Model.DTO.AppUserGroupToEdit>(Routes.Combine("usergroup", "usergroupgetforedit"),
            new Dictionary<string, object?> { { "userGroupId", userGroupId } });

        if (!dtoResult.IsSuccess)
        {
            _logger.Warn($"Échec métier lecture UserGroup: {dtoResult.ErrorMessage}");
        }
        
        // MapTo converts the framework group DTO to BAppUserGroupToEdit, on failure as well as on
        // success.
        return dtoResult.MapTo<Accecia.Framework.Net.Core.Model.DTO.AppUserGroupToEdit, BAppUserGroupToEdit>(_mapper);
    }
    public async Task<ApiResult<int?>> UserGroup_Edit(BAppUserGroupToEdit userGroup)
    {
        // The UI group is mapped to the framework DTO before posting to usergroupedit.
        var DTO = _mapper.Map<Accecia.Framework.Net.Core.Model.DTO.AppUserGroupToEdit>(userGroup);

        var t = await PostAsync<int?>(Routes.Combine("usergroup", "usergroupedit"), DTO);
                    
        if (!t.IsSuccess)
        {
            _logger.Warn($"Échec métier edit UserGroup: {t.ErrorMessage}");
        }
        
        return t;
    }

    /// <inheritdoc />
    public async Task<ApiResult<DeleteResult?>> UserGroup_Delete(int userGroupId)
    {
        // The delete posts a DeleteRequest with the group id and returns the DeleteResult?
        // unchanged, logging only on failure.
        var response =
            await PostAsync<DeleteResult?>(Routes.Combine("usergroup", "usergroupdelete"),
                new DeleteRequest(userGroupId));

        if (!response.IsSuccess) _logger.Warn($"Échec métier delete UserGroup: {response.ErrorMessage}");

        return response;
    }
    #endregion

    #region 📡 Recherches & Consultations


    #endregion
}
