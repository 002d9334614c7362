using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using CommunityToolkit.Mvvm.Messaging;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
    {
        public async Task<ApiResult<int?>> Company_SaveEbpConfigAsync(BAppCompanyEbpConfig config)
        {
            // The server works on AppCompanyEbpConfig, not the screen model, so the mapping must
            // come first; a missing AutoMapper map fails here, before any request is sent.
            var appCompanyEbpConfig = _mapper.Map<AppCompanyEbpConfig>(config);
            var result = await PostAsync<int?>(Routes.Combine("company", "saveebpconfig"), appCompanyEbpConfig);
            // A failed call is only logged, never thrown, so the caller must read IsSuccess on the
            // returned result.
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier {nameof(Company_SaveEbpConfigAsync)} : {result.ErrorMessage}");
            }
            return result;

        }

        #region Contrats

        /// <summary>
        /// Crée ou modifie un contrat 
        /// </summary>
        public async Task<ApiResult<int?>> Contract_EditAsync(BContractToEdit contract)
        {
            var toEdit = _mapper.Map<ContractToEdit>(contract);

            // A null id means the server assigned none; the same route handles both creation and
            // update.
            var result = await PostAsync<int?>(
                Routes.Combine("contractcontroller", "contractedit"),
                toEdit
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contract_EditAsync)} : {result.ErrorMessage}");
            return result;
        }

        /// <summary>
        /// Récupère un contrat et le map vers BContractToEdit.
        /// </summary>
        public async Task<ApiResult<BContractToEdit>> Contract_GetForEditAsync(int contractId)
        {
            var result = await GetAsync<ContractToEdit>(
                Routes.Combine("contractcontroller", "contractgetforedit"),
                new Dictionary<string, object> { ["contractId"] = contractId }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contract_GetForEditAsync)} (id={contractId}) : {result.ErrorMessage}");

            // The failure check runs on the server model before mapping, so the warning is logged
            // even when the mapped result carries no value; MapTo converts the payload but keeps
            // the success state and error message.
            return result.MapTo<ContractToEdit, BContractToEdit>(_mapper);
        }

        /// <summary>
        /// Supprime un contrat 
        /// </summary>
        public async Task<ApiResult<DeleteResult?>> Contract_DeleteAsync(int contractId)
        {
            // The reply is a nullable DeleteResult, so a successful call can still come back with
            // no value; callers must check both IsSuccess and the value.
            var result = await PostAsync<DeleteResult?>(
                Routes.Combine("contractcontroller", "contractdelete"),
                new DeleteRequest(contractId)
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contract_DeleteAsync)} (id={contractId}) : {result.ErrorMessage}");

            return result;
        }

        /// <summary>
        /// Associe un fichier applicatif à un contrat.
        /// </summary>
        public async Task<ApiResult<bool>> Contract_LinkFileAsync(int contractId, int appFileId)
        {
            // The body is an anonymous object, so the JSON property names ContractId and AppFileId
            // come straight from these member names; renaming them changes the request the server
            // receives.
            var result = await PostAsync<bool>(
                Routes.Combine("contractcontroller", "contractlinkfile"),
                new { ContractId = contractId, AppFileId = appFileId }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contract_LinkFileAsync)} : {result.ErrorMessage}");

            return result;
        }
        #endregion

        #region Contacts

        /// <summary>
        /// Crée ou modifie un contact.
        /// </summary>
        public async Task<ApiResult<int?>> Contact_EditAsync(BContactToEdit contact)
        {
            var toEdit = _mapper.Map<ContactToEdit>(contact);

            var result = await PostAsync<int?>(
                Routes.Combine("entitiescontroller", "contactedit"),
                toEdit
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contact_EditAsync)} : {result.ErrorMessage}");

            return result;
        }

        /// <summary>
        /// Récupère un contact et le map vers BContactToEdit.
        /// </summary>
        public async Task<ApiResult<BContactToEdit>> Contact_GetForEditAsync(int contactId)
        {
            var result = await GetAsync<ContactToEdit>(
                Routes.Combine("entitiescontroller", "contactgetforedit"),
                new Dictionary<string, object> { ["contactId"] = contactId }
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contact_GetForEditAsync)} (id={contactId}) : {result.ErrorMessage}");

            // As with contracts, failures are logged first and then passed on through MapTo, so
            // callers read IsSuccess and ErrorMessage on the BContactToEdit result.
            return result.MapTo<ContactToEdit, BContactToEdit>(_mapper);
        }

        /// <summary>
        /// Supprime un contact.
        /// </summary>
        public async Task<ApiResult<bool>> Contact_DeleteAsync(int contactId)
        {
            // Unlike contract deletion, this reply is only a bool, so callers get no detail beyond
            // success or failure.
            var result = await PostAsync<bool>(
                Routes.Combine("entitiescontroller", "contactdelete"),
                new DeleteRequest(contactId)
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contact_DeleteAsync)} (id={contactId}) : {result.ErrorMessage}");

            return result;
        }

        #endregion

        #region Recherche globale

        /// <summary>
        /// Recherche de contacts.
        /// </summary>
        public async Task<ApiResult<ContactSearchResponse>> Contact_SearchAsync(  ContactSearchRequest request,CancellationToken cancelToken = default)
        {
            // The token is passed to the request so that a search the user replaces or cancels
            // stops there; the other calls here cannot be cancelled.
            var result = await PostAsync<ContactSearchResponse>(
                Routes.Combine("entitiescontroller", "contactsearch"),
                request, cancelToken
            );

            if (!result.IsSuccess)
                _logger.Warn($"Échec métier {nameof(Contact_SearchAsync)} : {result.ErrorMessage}");

            return result;
        }

        #endregion
    }
}
