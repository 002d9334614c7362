using AutoMapper;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using Accecia.Framework.Net.UI.Core.Services.Cache.Abstractions;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
   public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
   {
      /// <summary>
      /// Authentification d'un utilisateur via RSA.
      /// </summary>
      public async Task<bool> AuthenticateUserAsync(int userId, string tempPassword, CancellationToken cancelToken = default)
      {
         // Only HttpRequestException is caught. Cancellation and JSON or key-parsing errors
         // propagate to the caller.
         try
         {
            _logger.Debug("Début de la séquence de récupération d'une clé RSA.");
            // The server's RSA public key is fetched on every call. A null, empty or whitespace
            // answer ends the sequence with false before any encryption is attempted.
            string rsaPublicKey = await _http.GetFromJsonAsync<string>(Routes.Combine("security", "getrsakey"), cancelToken);
            if (string.IsNullOrWhiteSpace(rsaPublicKey))
            {
               _logger.Warn("Clé RSA non récupérée (serveur injoignable ou route erronée).");
               return false;
            }
            // The rsa instance is disposed when the method exits, so it must only be used inside
            // this block.
            using var rsa = RSAHelper.BuildFromXmlString(rsaPublicKey);
            var request = new ResetPasswordRequest
            {
               UserId = userId,
               TempPassword = RSAHelper.Encrypt<string>(rsa, tempPassword),
               RsaXmlPublicKey = rsaPublicKey
            };
            var result = await PostAsync<bool>(Routes.Combine("usercontroller", "resetpasswordforuser"), request, cancelToken);
            // A failed or empty API result is reported as false, the same as a refused reset.
            // Callers cannot tell the two apart.
            return result?.Data ?? false;
         }
         catch (HttpRequestException ex)
         {
            _logger.Error(ex, "Serveur API injoignable lors de l'authentification.");
            return false;
         }
      }

      #region Rib

      public async Task<ApiResult<List<Accecia.Framework.Net.Core.Model.DTO.AppCompanyRIBToList>>> Rib_SearchAsync(int companyId)
      {
         var result = await GetAsync<List<Accecia.Framework.Net.Core.Model.DTO.AppCompanyRIBToList>>(Routes.Combine("ribcontroller", "ribsearch"), new Dictionary<string, object> { { "companyId", companyId } });
         if (!result.IsSuccess) _logger.Warn("Échec Rib_SearchAsync : " + result.ErrorMessage);
         return result;
      }

      public async Task<ApiResult<AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyRIBToEdit>> Rib_GetForEditAsync(int id)
      {
         var result = await GetAsync<Accecia.Framework.Net.Core.Model.DTO.AppCompanyRIBToEdit>("ribcontroller/ribgetforedit", new Dictionary<string, object> { { "id", id } });
         if (!result.IsSuccess) _logger.Warn($"Échec Rib_GetForEditAsync (id={id}) : {result.ErrorMessage}");
         // The API result is mapped from the framework DTO to the UI edit model, and the mapping
         // applies whether or not the call succeeded.
         return result.MapTo<Accecia.Framework.Net.Core.Model.DTO.AppCompanyRIBToEdit, AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyRIBToEdit>(_mapper);
      }

      public async Task<ApiResult<int?>> Rib_EditAsync(AlteRo.ERP.UI.Shared.Model.ToEdit.BAppCompanyRIBToEdit rib)
      {
         // The UI model is mapped back to the framework DTO before posting, so both sides of the
         // mapping must stay aligned.
         var dto = _mapper.Map<Accecia.Framework.Net.Core.Model.DTO.AppCompanyRIBToEdit>(rib);
         // The returned int? is passed through unchanged.
         ApiResult<int?> result = await PostAsync<int?>("ribcontroller/ribedit", dto);
         if (!result.IsSuccess) _logger.Warn("Échec Rib_EditAsync : " + result.ErrorMessage);
         return result;
      }

      public async Task<ApiResult<DeleteResult?>> Rib_DeleteAsync(int id)
      {
         // Deletion goes through POST with a DeleteRequest rather than an HTTP DELETE.
         var result = await PostAsync<DeleteResult?>("ribcontroller/ribdelete", new DeleteRequest(id));
         if (!result.IsSuccess) _logger.Warn($"Échec Rib_DeleteAsync (id={id}) : {result.ErrorMessage}");
         return result;
      }

      /// <summary>Recupère les droits d'un utilisateur pour une société donnée.</summary>
      public async Task<long?> User_GetRightsAsync(int userId, int companyId)
      {
         var result = await GetAsync<long?>(Accecia.Framework.Net.Core.Routes.Combine("usercontroller", "usergetrights"),
             new Dictionary<string, object> { { "userId", userId }, { "companyId", companyId } });
         if (!result.IsSuccess) _logger.Warn($"Échec récupération droits utilisateur {userId} / société {companyId}: {result.ErrorMessage}");
         // On failure only a warning is logged and Data is returned. Callers therefore receive
         // null or a default instead of an error, and must treat that as "rights unknown".
         return result.Data;
      }

      #endregion

      #region UserAppGroup

      /// <summary>Supprime l'appartenance d'un utilisateur à un groupe.</summary>
      public async Task<ApiResult<DeleteResult?>> UserAppGroup_DeleteAsync(int userGroupId)
      {
         var result = await PostAsync<DeleteResult?>(Accecia.Framework.Net.Core.Routes.Combine("usergroupcontroller", "usergroupdelete"), new DeleteRequest(userGroupId));
         if (!result.IsSuccess) _logger.Warn($"Échec UserAppGroup_DeleteAsync (id={userGroupId}) : {result.ErrorMessage}");
         return result;
      }

      #endregion

      #region Relance

      /// <summary>
      /// The method takes a facture id and returns every reminder for that invoice, mapped to the
      /// UI edit model.
      /// </summary>
      public async Task<ApiResult<List<BRelanceToEdit>>> Relance_SearchByFactureAsync(int factureId)
      {
         var result = await GetAsync<List<AlteRo.ERP.Shared.Model.RelanceToEdit>>(Routes.Combine("relancecontroller", "relancesearchbyfacture"), new Dictionary<string, object> { { "factureId", factureId } });
         if (!result.IsSuccess) _logger.Warn($"Échec Relance_SearchByFactureAsync (id={factureId}) : {result.ErrorMessage}");
         // The list is mapped element by element via AutoMapper, so a map from RelanceToEdit to
         // BRelanceToEdit must be configured.
         return result.MapTo<List<AlteRo.ERP.Shared.Model.RelanceToEdit>, List<BRelanceToEdit>>(_mapper);
      }

      public async Task<ApiResult<BRelanceToEdit>> Relance_GetForEditAsync(int factureId, int relanceParametresId)
      {
         var result = await GetAsync<AlteRo.ERP.Shared.Model.RelanceToEdit>(
            Routes.Combine("relancecontroller", "relancegetforedit"),
            new Dictionary<string, object> { { "factureId", factureId }, { "relanceParametresId", relanceParametresId } });
         if (!result.IsSuccess) _logger.Warn("Échec Relance_GetForEditAsync : " + result.ErrorMessage);
         return result.MapTo<AlteRo.ERP.Shared.Model.RelanceToEdit, BRelanceToEdit>(_mapper);
      }

      #endregion
   }
}
