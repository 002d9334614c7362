using System.Threading;

using Accecia.Framework.Net.UI.Core.Extensions;
using Accecia.Framework.Net.UI.Core.Model;

using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Extensions;
using Accecia.Framework.Net.Core;

namespace AlteRo.ERP.UI.Shared.Services;

/// <summary>
/// Service gérant les opérations de lecture, d'enregistrement, de recherche et d'impression pour les Devis.
/// </summary>
/// \ingroup Section_Services_Metier_ClientSide
public partial class ERPService
{
    /// <summary>
    /// Récupère un devis complet pour édition.
    /// </summary>
    public virtual async Task<ApiResult<BDevisToEdit>> Devis_GetForEditAsync(int devisId)
    {
        // The server type DevisToEdit is mapped to the client BDevisToEdit only after logging, so
        // a failed result still carries its error message through MapTo.
        var result = await GetAsync<DevisToEdit>(Routes.Combine("deviscontroller", "devisgetforedit"), new Dictionary<string, object> { { "devisId", devisId } });
        if (!result.IsSuccess) _logger.Warn($"Échec Devis_GetForEditAsync (id={devisId}) : {result.ErrorMessage}");
        return result.MapTo<DevisToEdit, BDevisToEdit>(_mapper);
    }

    /// <summary>
    /// Récupère un devis complet depuis l'archive.
    /// </summary>
    public virtual async Task<ApiResult<BDevisToEdit>> Devis_GetFromArchiveAsync(int saleDocumentId)
    {
        // The archive is looked up by sale document id, not by devis id, so the two ids must not
        // be swapped.
        var result = await GetAsync<DevisToEdit>(Routes.Combine("deviscontroller", "devisgetforarchive"), new Dictionary<string, object> { { "saleDocumentId", saleDocumentId } });
        if (!result.IsSuccess) _logger.Warn($"Échec Devis_GetFromArchiveAsync (id={saleDocumentId}) : {result.ErrorMessage}");
        return result.MapTo<DevisToEdit, BDevisToEdit>(_mapper);
    }

    /// <summary>
    /// Génère le devis depuis l'objet BDevisToEdit.
    /// </summary>
    public virtual async Task<ApiResult<DevisGenerateResponse>> Devis_GenerateAsync(BDevisToEdit devis)
    {
        var request = new DevisGenerateRequest
        {
            ItemToSave = (DevisToEdit)_mapper.Map<DevisToEdit>(devis)
        };

        // The response is returned as the server type, with no mapping to a client model.
        var result = await PostAsync<DevisGenerateResponse>(Routes.Combine("deviscontroller", "devisgenerate"), request);
        if (!result.IsSuccess) _logger.Warn($"Échec Devis_GenerateAsync : {result.ErrorMessage}");

        return result;
    }

    /// <summary>
    /// Génère la prévisualisation d'impression mappée depuis l'objet BDevisToEdit.
    /// </summary>
    public virtual async Task<ApiResult<DevisPrintPreviewResponse>> Devis_PrintPreviewAsync(BDevisToEdit devis)
    {
        var request = new DevisPrintPreviewRequest
        {
            ItemToPrint = (DevisToEdit)_mapper.Map<DevisToEdit>(devis)
        };

        var result = await PostAsync<DevisPrintPreviewResponse>(Routes.Combine("deviscontroller", "devisprintpreview"), request);
        if (!result.IsSuccess) _logger.Warn($"Échec Devis_PrintPreviewAsync : {result.ErrorMessage}");

        return result;
    }

    /// <summary>
    /// Recherche paginée de devis (pour la grille)
    /// </summary>
    public virtual async Task<ApiResult<DevisSearchResponse>> Devis_SearchAsync(DevisSearchRequest request, CancellationToken cancelToken = default)
    {
        // Only search takes a cancellation token, so a grid refresh can abandon an outdated page
        // request.
        var result = await PostAsync<DevisSearchResponse>(Routes.Combine("deviscontroller", "devissearch"), request, cancelToken);
        if (!result.IsSuccess) _logger.Warn($"Échec Devis_SearchAsync : {result.ErrorMessage}");

        return result;
    }

    /// <summary>
    /// Change le statut d'un devis
    /// </summary>
    public virtual async Task<ApiResult<bool>> Devis_SetStatutAsync(int devisId, StatutDevis statut, DateTime statutDate)
    {
        // Status, date and id travel as query values on a GET; the status is passed as the enum
        // itself and the date as a DateTime.
        var result = await GetAsync<bool>(Routes.Combine("deviscontroller", "devissetstatut"), new Dictionary<string, object>
        {
            { "devisId", devisId },
            { "statut", statut },
            { "statutDate", statutDate }
        });

        if (!result.IsSuccess) _logger.Warn($"Échec Devis_SetStatutAsync : {result.ErrorMessage}");

        return result;
    }
}
