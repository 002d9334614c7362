using System.Diagnostics;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.UI.Core.Extensions;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Extensions;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService: FileService<BAuthenticatedUser>, IERPService
    {
        /// <summary>
        /// Searches contracts; a failed result is logged as a warning and still returned, so
        /// callers must check IsSuccess themselves.
        /// </summary>
        public async Task<ApiResult<ContractSearchResponse>> Contract_SearchAsync(ContractSearchRequest request, CancellationToken cancelToken)
        {
            var result = await PostAsync<ContractSearchResponse>(Routes.Combine("contractcontroller", "contractsearch"), request, cancelToken);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Contract_SearchAsync : {result.ErrorMessage}");
            }
            return result;
        }

        /// <summary>
        /// The UI-side contract is mapped to the shared ContractToEdit model before it is wrapped
        /// in the preview request; unlike the search, this call takes no cancellation token.
        /// </summary>
        public async Task<ApiResult<ContractPrintPreviewResponse>> Contract_PrintPreviewAsync(BContractToEdit contract)
        {
            var contractToEdit = _mapper.Map<ContractToEdit>(contract);
            var result = await PostAsync<ContractPrintPreviewResponse>(
                Routes.Combine("contractcontroller", "contractprintpreview"),
                new ContractPrintPreviewRequest { ItemToPrint = contractToEdit });
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Contract_PrintPreviewAsync : {result.ErrorMessage}");
            }

            return result;
        }

        public async Task<ApiResult<bool>> Contract_UnlinkFileAsync(int contractId, int appFileId)
        {
            // Both ids go in an anonymous object, so the JSON property names follow the parameter
            // names contractId and appFileId.
            var result = await PostAsync<bool>(
                Routes.Combine("contractcontroller", "contractunlinkfile"),
                new { contractId, appFileId });
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Contract_UnlinkFileAsync : {result.ErrorMessage}");
            }

            return result;
        }

        /// <summary>
        /// Returns false rather than throwing when the key cannot be fetched, the server is
        /// unreachable or the update call yields no data; only HttpRequestException is caught, so
        /// other failures still propagate.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(string oldPassword, string newPassword, CancellationToken cancelToken = default)
        {
            try
            {
                _logger.Debug("Début de la séquence de récupération d'une clé RSA.");
                // A fresh public key is fetched on every call, so both passwords are always
                // encrypted with the key the server currently hands out.
                var key = await _http.GetFromJsonAsync<string>(Routes.Combine("security", "getrsakey"), cancelToken);

                // Without a key nothing can be encrypted, so the request is never sent in clear
                // text.
                if (string.IsNullOrWhiteSpace(key))
                {
                    _logger.Warn("Clé RSA non récupérée (serveur injoignable ou route erronée).");
                    return false;
                }

                // The RSA instance is disposed when the method exits, after both encryptions.
                using var safeRsa = RSAHelper.BuildFromXmlString(key);

                var updatePasswordRequest = new UpdatePasswordRequest
                {
                    OldPassword = RSAHelper.Encrypt<string>(safeRsa, oldPassword),
                    NewPassword = RSAHelper.Encrypt<string>(safeRsa, newPassword),
                    RsaXmlPublicKey = key
                };

                var result = await PostAsync<bool>(Routes.Combine("usercontroller", "currentuserupdatepassword"), updatePasswordRequest, cancelToken);

                // A null result or null Data counts as failure, so the caller only sees true when
                // the server confirms the change.
                return result?.Data ?? false;
            }
            catch (HttpRequestException ex)
            {
                _logger.Error(ex, "Serveur API injoignable lors de l'authentification.");
                return false;
            }
        }

        /// <summary>
        /// Récupère une observation de deal par id.
        /// </summary>
        public async Task<ApiResult<BDealObservationToEdit>> DealObservation_GetForEditAsync(int id)
        {
            var result = await GetAsync<DealObservationToEdit>(Routes.Combine("dealcontroller", "dealobservationgetforedit"), new Dictionary<string, object>{{"id",id}});
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier DealObservation_GetForEditAsync (id={id}) : {result.ErrorMessage}");
            }

            // The result is mapped back to the UI-side type even on failure, so the error details
            // stay available to the caller.
            return result.MapTo<DealObservationToEdit, BDealObservationToEdit>(_mapper);
        }

        /// <summary>
        /// Enregistre un DealObservation.
        /// </summary>
        public async Task<ApiResult<int?>> DealObservation_EditAsync(BDealObservationToEdit observation)
        {
            // The shared model is named in full to keep it apart from the UI-side observation
            // type.
            var observationToEdit = _mapper.Map<AlteRo.ERP.Shared.Model.DealObservationToEdit>(observation);
            var result = await PostAsync<int?>(Routes.Combine("dealcontroller", "dealobservationedit"), observationToEdit);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier DealObservation_EditAsync : {result.ErrorMessage}");
            }

            return result;
        }

        public async Task<ApiResult<bool>> DealObservation_DeleteAsync(int id)
        {
            var result = await DeleteAsync<bool>(Routes.Combine("dealcontroller", "dealobservationdelete"),new Dictionary<string, object>{{"id",id}});
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier DealObservation_DeleteAsync (id={id}) : {result.ErrorMessage}");
            }

            return result;
        }

        public async Task<ApiResult<List<DealObservationToList>>> DealObservations_GetByDealIdAsync(int dealId)
        {
            var result = await GetAsync<List<DealObservationToList>>(Routes.Combine("dealcontroller", "dealobservationsgetbydealid"), new Dictionary<string, object>{{"dealId",dealId}});
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier DealObservations_GetByDealIdAsync (id={dealId}) : {result.ErrorMessage}");
            }

            return result;
        }
    }
}
