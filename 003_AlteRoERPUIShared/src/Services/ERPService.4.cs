using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.UI.Shared.Extensions;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Shared.Services
{
	public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
	{
		public async Task<ApiResult<int?>> Vat_EditAsync(BVatToEdit vat)
		{
			// The UI model is mapped to the shared DTO before sending; the API receives only what
			// the mapping copies.
			var dto = _mapper.Map<AlteRo.ERP.Shared.Model.VatToEdit>(vat);
			var result = await PostAsync<int?>(Routes.Combine("vatcontroller", "vatedit"), dto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Vat_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>Crée ou met à jour une famille d'articles. Retourne l'Id de la famille en cas de succès.</summary>
		public async Task<ApiResult<int?>> ArticleFamily_EditAsync(BFamilleArticleToEdit family)
		{
			var dto = _mapper.Map<ArticleFamilyToEdit>(family);
			var result = await PostAsync<int?>(Routes.Combine("articlecontroller", "articlefamilyedit"), dto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier ArticleFamily_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Supprime une famille d'articles (ArticleFamily) via DeleteRequest.
		/// </summary>
		public async Task<ApiResult<DeleteResult?>> ArticleFamily_DeleteAsync(int id)
		{
			var result = await PostAsync<DeleteResult?>(Routes.Combine("articlecontroller", "articlefamilydelete"), new DeleteRequest(id));
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier ArticleFamily_DeleteAsync (id={id}) : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Supprime une adresse via DeleteRequest (id = AddressId).
		/// </summary>
		public async Task<ApiResult<bool>> Address_DeleteAsync(int addressId)
		{
			// Deletion is sent as a POST with a DeleteRequest body, not an HTTP DELETE.
			var result = await PostAsync<bool>(Routes.Combine("entitiescontroller", "addressdelete"), new DeleteRequest(addressId));
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_DeleteAsync (id={addressId}) : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>Crée ou met à jour une adresse. Retourne l'Id de l'adresse en cas de succès.</summary>
		public async Task<ApiResult<int?>> Address_EditAsync(BAddressToEdit address)
		{
			var dto = _mapper.Map<AddressToEdit>(address);
			var result = await PostAsync<int?>(Routes.Combine("entitiescontroller", "addressedit"), dto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>Charge une adresse pour édition (AddressToEdit).</summary>
		public async Task<ApiResult<BAddressToEdit>> Address_GetForEditAsync(int addressId)
		{
			// The parameter name must match what the addressgetforedit endpoint expects, since it
			// is sent in the query string.
			var result = await GetAsync<AddressToEdit>(Routes.Combine("entitiescontroller", "addressgetforedit"), new Dictionary<string, object?> { { "addressId", addressId } });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_GetForEditAsync (id={addressId}) : {result.ErrorMessage}");
			}
			// The mapping runs on failures too, so the caller receives the error and status
			// carried over into the BAddressToEdit result instead of a null.
			return result.MapTo<AddressToEdit, BAddressToEdit>(_mapper);
		}

		/// <summary>Géocode une adresse (ligne complète).</summary>
		public async Task<ApiResult<GeocodingResult>> Address_GeocodeAsync(string query)
		{
			var result = await GetAsync<GeocodingResult>(Routes.Combine("entitiescontroller", "addressgeocode"), new Dictionary<string, object?> { { "query", query } });
			if (!result.IsSuccess)
			{
				// The raw query text is written to the log, so any address typed by the user ends
				// up there.
				_logger.Warn($"Échec métier Address_GeocodeAsync (query={query}) : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>Recherche des adresses pour autocomplete.</summary>
		public async Task<ApiResult<AddressSearchResponse>> Address_SearchAsync(AddressSearchRequest request, CancellationToken cancelToken = default)
		{
			// The token is passed through so a newer autocomplete keystroke can cancel a search
			// still in flight.
			var result = await PostAsync<AddressSearchResponse>(Routes.Combine("entitiescontroller", "addresssearch"), request, cancelToken);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_SearchAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Sauvegarde une image dans la table AppFile via l'API Net.Core (FileController/appfilesave).
		/// Retourne l'Id de l'image en BDD en cas de succès.
		/// </summary>
		public async Task<ApiResult<int?>> AppFile_SaveAsync(AppFile_SaveRequest request)
		{
			// The API answers with an AppFile_SaveResponse; only its AppFileId is passed back, so
			// callers get the same ApiResult<int?> shape as the other edit methods.
			var result = await PostAsync<AppFile_SaveResponse>(Routes.Combine("filecontroller", "appfilesave"), request);
			// A success with no body is treated as a failure rather than returning a null Id as
			// success.
			if (result.IsSuccess && result.Data is not null)
			{
				return ApiResult<int?>.Ok(result.Data.AppFileId);
			}
			// Unlike the other methods, nothing is logged here; the error message falls back to a
			// fixed text when the API gave none, and the status code is kept.
			return ApiResult<int?>.Failure(result.ErrorMessage ?? "Échec de l'enregistrement", result.StatusCode);
		}
	}
}
