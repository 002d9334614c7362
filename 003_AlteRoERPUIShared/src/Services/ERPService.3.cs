using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using AutoMapper;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Shared.Services
{
	/// <summary>
	/// Service métier responsable des communications HTTP.
	/// Modèle strictement asynchrone pour les appels serveurs.
	/// </summary>
	public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
	{
		#region DEVIS

		/// <summary>
		/// Prévisualiser un devis avec les lignes modifiées (affichées dans l'UI mais non sauvegardées).
		/// </summary>
		/// <param name="devis">Le devis avec les lignes de l'UI</param>
		/// <returns>La réponse de l'API contenant l'aperçu du devis.</returns>
		public async Task<ApiResult<DevisPrintPreviewResponse>> Devis_PrintPreviewAsync(BDevisToEdit devis)
		{
			// The screen model is mapped to the shared DTO before sending. Lines edited in the UI
			// but not yet saved travel inside ItemToPrint, so the preview shows unsaved content.
			DevisToEdit _devisDto = _mapper.Map<DevisToEdit>(devis);

			DevisPrintPreviewRequest request = new()
			{
				ItemToPrint = _devisDto
			};

			// This call takes no cancellation token, so a preview cannot be cancelled from the
			// caller once started.
			ApiResult<DevisPrintPreviewResponse> result = await PostAsync<DevisPrintPreviewResponse>(Routes.Combine("deviscontroller", "devisprintpreview"), request);

			// A failed result is only logged, never thrown. The caller must check IsSuccess on the
			// returned value.
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec Devis_PrintPreviewAsync : {result.ErrorMessage}");
			}

			return result;
		}

		#endregion

		#region ENTITY

		/// <summary>
		/// Rechercher des entités (contacts) selon des critères.
		/// </summary>
		/// <param name="request">Le modèle de recherche paginée des entités.</param>
		/// <returns>Un modèle optimisé pour l'affichage.</returns>
		public async Task<ApiResult<EntitySearchResponse>> Entity_SearchAsync(EntitySearchRequest request, CancellationToken cancelToken = default)
		{
			// Only the search calls accept a cancelToken. It lets a newer search cancel an older
			// one, while edit, delete and link calls always run to completion.
			var result = await PostAsync<EntitySearchResponse>(Routes.Combine("entitiescontroller", "entitysearch"), request, cancelToken);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Entity_SearchAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Récupérer une entité existant pour modification.
		/// </summary>
		/// <param name="entityId">L'identifiant de l'entité à récupérer.</param>
		/// <returns>Le modèle de données métier de l'entité.</returns>
		public async Task<ApiResult<BEntityToEdit>> Entity_GetForEditAsync(Int32 entityId)
		{
			// nameof(entityId) sets the query-string key, so renaming the method parameter
			// silently renames the key sent to the server.
			var result = await GetAsync<EntityToEdit>(Routes.Combine("entitiescontroller", "entitygetforedit"), new Dictionary<String, Object?> { { nameof(entityId), entityId } });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Entity_GetForEditAsync (id={entityId}) : {result.ErrorMessage}");
			}
			// The warning is written before mapping, so a failed call is logged whatever MapTo
			// then returns to the caller.
			return result.MapTo<EntityToEdit, BEntityToEdit>(_mapper);
		}

		/// <summary>
		/// Enregistrer une nouvelle entité ou modifier une entité existante.
		/// </summary>
		public async Task<ApiResult<Int32?>> Entity_EditAsync(BEntityToEdit entity)
		{
			// The screen model is converted to the DTO the server expects. Properties without a
			// mapping are not sent.
			EntityToEdit _entityDto = _mapper.Map<EntityToEdit>(entity);
			// The Int32? result carries the id of the saved entity; for a new record this is the
			// id the server assigned.
			var result = await PostAsync<Int32?>(Routes.Combine("entitiescontroller", "entityedit"), _entityDto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Entity_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Lier un fichier existant à une entité.
		/// </summary>
		/// <param name="entityId">L'identifiant de l'entité.</param>
		/// <param name="appFileId">L'identifiant du fichier existant.</param>
		public async Task<ApiResult<Boolean>> Entity_LinkFileAsync(Int32 entityId, Int32 appFileId)
		{
			// The property names EntityId and AppFileId form the request contract. Renaming them
			// changes the JSON sent and breaks the binding on the server.
			var result = await PostAsync<Boolean>(Routes.Combine("entitiescontroller", "entitylinkfile"), new { EntityId = entityId, AppFileId = appFileId });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Entity_LinkFileAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Délier un fichier d'une entité.
		/// </summary>
		/// <param name="entityId">L'identifiant de l'entité.</param>
		/// <param name="appFileId">L'identifiant du fichier existant.</param>
		public async Task<ApiResult<Boolean>> Entity_UnlinkFileAsync(Int32 entityId, Int32 appFileId)
		{
			// Same body as the link call, so the two stay symmetric: only the route differs.
			var result = await PostAsync<Boolean>(Routes.Combine("entitiescontroller", "entityunlinkfile"), new { EntityId = entityId, AppFileId = appFileId });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Entity_UnlinkFileAsync : {result.ErrorMessage}");
			}
			return result;
		}

		#endregion

		#region ADDRESS

		/// <summary>
		/// Rechercher des adresses selon des critères.
		/// </summary>
		/// <param name="request">Le modèle de recherche paginée des adresses.</param>
		/// <returns>Un modèle optimisé pour l'affichage.</returns>
		public async Task<ApiResult<AddressSearchResponse>> Address_SearchAsync(AddressSearchRequest request, CancellationToken cancelToken = default)
		{
			var result = await PostAsync<AddressSearchResponse>(Routes.Combine("entitiescontroller", "addresssearch"), request, cancelToken);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_SearchAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Récupérer une adresse existante pour modification.
		/// </summary>
		/// <param name="addressId">L'identifiant de l'adresse à récupérer.</param>
		/// <returns>Le modèle de données métier de l'adresse.</returns>
		public async Task<ApiResult<BAddressToEdit>> Address_GetForEditAsync(Int32 addressId)
		{
			// The query key comes from nameof(addressId). Renaming the parameter changes the key
			// the server receives.
			var result = await GetAsync<AddressToEdit>(Routes.Combine("entitiescontroller", "addressgetforedit"), new Dictionary<String, Object?> { { nameof(addressId), addressId } });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_GetForEditAsync (id={addressId}) : {result.ErrorMessage}");
			}
			return result.MapTo<AddressToEdit, BAddressToEdit>(_mapper);
		}

		/// <summary>
		/// Enregistrer une nouvelle adresse ou modifier une adresse existante.
		/// </summary>
		/// <param name="address">Données de l'adresse à enregistrer.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public async Task<ApiResult<Int32?>> Address_EditAsync(BAddressToEdit address)
		{
			AddressToEdit _addressDto = _mapper.Map<AddressToEdit>(address);
			// The returned Int32? is the address id after saving, which lets a new address be
			// reopened by id.
			var result = await PostAsync<Int32?>(Routes.Combine("entitiescontroller", "addressedit"), _addressDto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Supprime une adresse existante.
		/// </summary>
		/// <param name="addressId">L'identifiant de l'adresse à supprimer.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public async Task<ApiResult<Boolean>> Address_DeleteAsync(Int32 addressId)
		{
			// Deletion goes through POST with a DeleteRequest wrapping the id, not through an HTTP
			// DELETE verb.
			var request = new DeleteRequest(addressId);
			var result = await PostAsync<Boolean>(Routes.Combine("entitiescontroller", "addressdelete"), request);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Address_DeleteAsync (id={addressId}) : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Géocoder une adresse textuelle via le serveur.
		/// </summary>
		public async Task<ApiResult<GeocodingResult>> Address_GeocodeAsync(String query)
		{
			// The free-text query goes as a GET parameter named by nameof(query). Renaming the
			// parameter renames the key.
			var result = await GetAsync<GeocodingResult>(Routes.Combine("entitiescontroller", "addressgeocode"), new Dictionary<String, Object?> { { nameof(query), query } });
			if (!result.IsSuccess)
			{
				// The full query text is written to the log on failure, so whatever address the
				// user typed ends up in the warning.
				_logger.Warn($"Échec métier Address_GeocodeAsync (query={query}) : {result.ErrorMessage}");
			}
			return result;
		}

		#endregion

		#region CONTACT

		/// <summary>
		/// Rechercher des contacts selon des critères.
		/// </summary>
		/// <param name="request">Le modèle de recherche paginée des contacts.</param>
		/// <returns>Un modèle optimisé pour l'affichage.</returns>
		public async Task<ApiResult<ContactSearchResponse>> Contact_SearchAsync(ContactSearchRequest request, CancellationToken cancelToken = default)
		{
			var result = await PostAsync<ContactSearchResponse>(Routes.Combine("entitiescontroller", "contactsearch"), request, cancelToken);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Contact_SearchAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Récupérer un contact existant pour modification.
		/// </summary>
		/// <param name="contactId">L'identifiant du contact à récupérer.</param>
		/// <returns>Le modèle de données métier du contact.</returns>
		public async Task<ApiResult<BContactToEdit>> Contact_GetForEditAsync(Int32 contactId)
		{
			// The query key comes from nameof(contactId). Keep the parameter name in step with the
			// server.
			var result = await GetAsync<ContactToEdit>(Routes.Combine("entitiescontroller", "contactgetforedit"), new Dictionary<String, Object?> { { nameof(contactId), contactId } });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Contact_GetForEditAsync (id={contactId}) : {result.ErrorMessage}");
			}
			return result.MapTo<ContactToEdit, BContactToEdit>(_mapper);
		}

		/// <summary>
		/// Enregistrer un nouveau contact ou modifier un contact existant.
		/// </summary>
		/// <param name="contact">Données du contact à enregistrer.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public async Task<ApiResult<Int32?>> Contact_EditAsync(BContactToEdit contact)
		{
			ContactToEdit _contactDto = _mapper.Map<ContactToEdit>(contact);
			// The returned Int32? is the contact id after saving.
			var result = await PostAsync<Int32?>(Routes.Combine("entitiescontroller", "contactedit"), _contactDto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Contact_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Supprimer un contact.
		/// </summary>
		/// <param name="contactId">L'identifiant du contact à supprimer.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public async Task<ApiResult<Boolean>> Contact_DeleteAsync(Int32 contactId)
		{
			// Same DeleteRequest wrapper as for addresses. Only the route tells the server which
			// kind of record to remove.
			var request = new DeleteRequest(contactId);
			var result = await PostAsync<Boolean>(Routes.Combine("entitiescontroller", "contactdelete"), request);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec métier Contact_DeleteAsync (id={contactId}) : {result.ErrorMessage}");
			}
			return result;
		}

		#endregion

		#region FACTURE

		/// <summary>
		/// Rechercher des factures selon des critères.
		/// </summary>
		public async Task<ApiResult<FactureSearchResponse>> Facture_SearchAsync(FactureSearchRequest request, CancellationToken cancelToken = default)
		{
			var result = await PostAsync<FactureSearchResponse>(Routes.Combine("facturecontroller", "facturesearch"), request, cancelToken);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec Facture_SearchAsync : {result.ErrorMessage}");
			}
			return result;
		}

		/// <summary>
		/// Récupérer une facture existante pour modification.
		/// </summary>
		public async Task<ApiResult<BFactureToEdit>> Facture_GetForEditAsync(Int32 factureId)
		{
			// The query key comes from nameof(factureId). Renaming the parameter changes the key
			// the server receives.
			var result = await GetAsync<FactureToEdit>(Routes.Combine("facturecontroller", "facturegetforedit"), new Dictionary<String, Object?> { { nameof(factureId), factureId } });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec Facture_GetForEditAsync (id={factureId}) : {result.ErrorMessage}");
			}
			return result.MapTo<FactureToEdit, BFactureToEdit>(_mapper);
		}

		/// <summary>
		/// Récupérer une facture en mode lecture seule (archive).
		/// </summary>
		public async Task<ApiResult<BFactureToEdit>> Facture_GetForArchiveAsync(Int32 saleDocumentId)
		{
			// The archive route takes saleDocumentId as its key, while the edit route takes
			// factureId. The key names differ even though both load a FactureToEdit.
			var result = await GetAsync<FactureToEdit>(
				Routes.Combine("facturecontroller", "facturegetforarchive"),
				new Dictionary<String, Object?> { { nameof(saleDocumentId), saleDocumentId } });
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec Facture_GetForArchiveAsync (id={saleDocumentId}) : {result.ErrorMessage}");
			}
			return result.MapTo<FactureToEdit, BFactureToEdit>(_mapper);
		}

		/// <summary>
		/// Enregistrer une nouvelle facture ou modifier une facture existante.
		/// </summary>
		public async Task<ApiResult<Int32?>> Facture_EditAsync(BFactureToEdit facture)
		{
			FactureToEdit _factureDto = _mapper.Map<FactureToEdit>(facture);
			// The returned Int32? is the invoice id after saving.
			var result = await PostAsync<Int32?>(Routes.Combine("facturecontroller", "factureedit"), _factureDto);
			if (!result.IsSuccess)
			{
				_logger.Warn($"Échec Facture_EditAsync : {result.ErrorMessage}");
			}
			return result;
		}

	public async Task<ApiResult<bool>> Facture_LinkFileAsync(int factureId, int appFileId)
	{
		// The anonymous object's property names FactureId and AppFileId make up the request body,
		// so renaming them changes what is sent.
		var result = await PostAsync<bool>(Routes.Combine("facturecontroller", "facturelinkfile"), new { FactureId = factureId, AppFileId = appFileId });
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec Facture_LinkFileAsync : {result.ErrorMessage}");
		}
		return result;
	}

	public async Task<ApiResult<bool>> Facture_UnlinkFileAsync(int factureId, int appFileId)
	{
		var result = await PostAsync<bool>(Routes.Combine("facturecontroller", "factureunlinkfile"), new { FactureId = factureId, AppFileId = appFileId });
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec Facture_UnlinkFileAsync : {result.ErrorMessage}");
		}
		return result;
	}

		#endregion

		#region EXPORT COMPTA

		/// <summary>
		/// Unlike the other sections, the three accounting-export calls return the ApiResult
		/// without logging, so a failure here reaches the caller with no warning in the log.
		/// </summary>
		public async Task<ApiResult<ExportComptaSearchResponse>> ExportCompta_SearchAsync(ExportComptaSearchRequest request)
		{
			return await PostAsync<ExportComptaSearchResponse>(Routes.Combine("exportcomptacontroller", "exportcomptasearch"), request);
		}

		/// <summary>
		/// The Int32? result carries the id of the created export, which
		/// ExportCompta_GetDocumentsAsync takes as exportId.
		/// </summary>
		public async Task<ApiResult<Int32?>> ExportCompta_ExportFacturesAsync(ExportComptaExportFacturesRequest request)
		{
			return await PostAsync<Int32?>(Routes.Combine("exportcomptacontroller", "exportcomptaexportfactures"), request);
		}

		public async Task<ApiResult<List<ExportComptaDocumentToList>>> ExportCompta_GetDocumentsAsync(Int32 exportId)
		{
			// The query key comes from nameof(exportId), so the parameter name is part of the
			// server contract.
			return await GetAsync<List<ExportComptaDocumentToList>>(
				Routes.Combine("exportcomptacontroller", "exportcomptagetdocuments"),
				new Dictionary<String, Object?> { { nameof(exportId), exportId } });
		}

		#endregion
	

    /// <summary>
    /// Supprime une facture.
    /// </summary>
    public async Task<ApiResult<DeleteResult?>> Facture_DeleteAsync(int factureId)
    {
        // These route segments are literal lowercase strings, not ERPRoutes constants, so they
        // must be kept in step with the server by hand.
        ApiResult<DeleteResult?> result = await PostAsync<DeleteResult?>(Routes.Combine(
            "facturecontroller",
            "facturedelete"), new DeleteRequest(factureId));

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec Facture_DeleteAsync (id={factureId}) : {result.ErrorMessage}");
        }

        return result;
    }


    /// <summary>Supprime un export comptable.</summary>
    public async Task<ApiResult<DeleteResult?>> ExportCompta_DeleteAsync(int exportId)
    {
        ApiResult<DeleteResult?> result = await PostAsync<DeleteResult?>(Routes.Combine(
            "exportcomptacontroller",
            "exportcomptadelete"), new DeleteRequest(exportId));

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier ExportCompta_DeleteAsync (id={exportId}) : {result.ErrorMessage}");
        }

        return result;
    }
}
}
