using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Extensions;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Shared.Services;

/// <summary>
/// Service client ERP.
/// </summary>
public partial class ERPService : FileService<BAuthenticatedUser>, IERPService, IFileService
{
    /// <summary>
    /// Récupère une facture depuis l'API.
    /// </summary>
    public async Task<ApiResult<BFactureToEdit?>> GetFactureAsync(int factureId)
    {
         // The query key comes from nameof on the request DTO, so renaming FactureId there also
         // renames the key sent to the server.
         ApiResult<FactureToEdit> result = await GetAsync<FactureToEdit>(Routes.Combine(
             ERPRoutes._Controller.Facture,
             ERPRoutes._Action.FactureGetForEdit), new Dictionary<string, object?>()
             {
                 { nameof(FactureGetForEditRequest.FactureId), factureId }
             });

         // A failure is only logged as a warning and never thrown, so the caller must check
         // IsSuccess.
         if (!result.IsSuccess)
         {
             _logger.Warn($"Échec Facture_GetForEditAsync (id={factureId}) : {result.ErrorMessage}");
         }

         // The result goes through MapTo even on failure, so the error information reaches the
         // caller in the mapped result type.
         return result.MapTo<FactureToEdit, BFactureToEdit>(_mapper);
    }

    /// <summary>
    /// Crée ou met à jour une facture.
    /// </summary>
    public async Task<ApiResult<int?>> GetSaveFactureAsync(BFactureToEdit facture)
    {
        // The UI model is mapped to the API DTO before posting, so any field missing from the
        // mapping profile is not saved.
        ApiResult<int?> result =
            await PostAsync<int?>(Routes.Combine(
                    ERPRoutes._Controller.Facture,
                    ERPRoutes._Action.FactureSave),
                _mapper.Map<FactureToEdit>(facture));

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec Facture_SaveAsync : {result.ErrorMessage}");
        }

        return result;
    }

    /// <summary>
    /// Supprime une facture.
    /// </summary>
    public async Task<ApiResult<DeleteResult?>> GetDeleteFactureAsync(int factureId)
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

    /// <summary>
    /// Exporte des factures.
    /// </summary>
    public async Task<ApiResult<int?>> ExportFacturesAsync(ExportComptaExportFacturesRequest request)
        => await PostAsync<int?>(Routes.Combine(
                    "exportcomptacontroller",
                    "exportcomptaexportfactures"),
                request);

    /// <summary>Recherche dans les exports comptables (filtres serveur).</summary>
    public async Task<ApiResult<ExportComptaSearchResponse>> Export_SearchAsync(
        ExportComptaSearchRequest request)
        => await PostAsync<ExportComptaSearchResponse>(Routes.Combine(
                    "exportcomptacontroller",
                    "exportcomptasearch"),
                request);

    /// <summary>Documents d'un export (DTO liste léger).</summary>
    public async Task<ApiResult<List<ExportComptaDocumentToList>?>> Export_GetDocumentsAsync(int exportId)
    {
        // Unlike the delete methods, a failure here is not logged and is returned as is.
        var result = await GetAsync<List<ExportComptaDocumentToList>>(Routes.Combine(
                "exportcomptacontroller",
                "exportcomptagetdocuments"),
            new Dictionary<string, object?>
            {
                { "exportId", exportId }
            });
        return result;
    }

    /// <summary>Supprime un export comptable.</summary>
    public async Task<ApiResult<DeleteResult?>> Export_DeleteAsync(int exportId)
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

    /// <summary>Entity_SearchAsync : recherche des entités.</summary>
    public async Task<ApiResult<EntitySearchResponse?>> Entity_SearchAsync(
        EntitySearchRequest request,
        CancellationToken cancelToken = default)
    {
        // This is the only call in the service that accepts a cancellation token, so only an
        // entity search can be cancelled by the caller.
        ApiResult<EntitySearchResponse?> result = await PostAsync<EntitySearchResponse?>(Routes.Combine(
            "entitiescontroller",
            "entitysearch"), request, cancelToken);

        if (!result.IsSuccess)
        {
            _logger.Warn("Échec métier Entity_SearchAsync : " + result.ErrorMessage);
        }

        return result;
    }

    /// <summary>GetForEditAsync : une entité pour son FICHE.</summary>
    public async Task<ApiResult<BEntityToEdit?>> Entity_GetForEditAsync(int entityId)
    {
        // The query key "entityId" is a literal string and must match the server parameter name
        // exactly.
        ApiResult<EntityToEdit> result = await GetAsync<EntityToEdit>(Routes.Combine(
            "entitiescontroller",
            "entitygetforedit"), new Dictionary<string, object?>()
            {
                { "entityId", entityId }
            });

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Entity_GetForEditAsync (id={entityId}) : {result.ErrorMessage}");
        }

        return result.MapTo<EntityToEdit, BEntityToEdit>(_mapper);
    }

    /// <summary>Entity_LinkFileAsync : lie un fichier à une entité.</summary>
    public async Task<ApiResult<bool>> Entity_LinkFileAsync(int entityId, int appFileId)
    {
        // The anonymous object's property names become the body field names, so renaming either
        // parameter changes the payload the server receives.
        ApiResult<bool> result = await PostAsync<bool>(Routes.Combine(
            "entitiescontroller",
            "entitylinkfile"),
            new { entityId, appFileId });

        if (!result.IsSuccess)
        {
            _logger.Warn("Échec métier Entity_LinkFileAsync : " + result.ErrorMessage);
        }

        return result;
    }

    /// <summary>Entity_UnlinkFileAsync : délie un fichier d'une entité.</summary>
    public async Task<ApiResult<bool>> Entity_UnlinkFileAsync(int entityId, int appFileId)
    {
        // This uses the same body shape as the link call, and only the route differs.
        ApiResult<bool> result = await PostAsync<bool>(Routes.Combine(
            "entitiescontroller",
            "entityunlinkfile"),
            new { entityId, appFileId });

        if (!result.IsSuccess)
        {
            _logger.Warn("Échec métier Entity_UnlinkFileAsync : " + result.ErrorMessage);
        }

        return result;
    }
}
