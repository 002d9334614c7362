/*
 * Turns typed UI calls for contracts, deals, deal observations and devis into HTTP requests
 * against controller routes built with Routes.Combine, using the inherited GetAsync, PostAsync,
 * DeleteAsync and UploadAsync helpers. Every wrapper awaits its request, logs a warning through
 * _logger when the ApiResult is not a success, and returns the result to the caller rather than
 * throwing. Edit, print and generate methods first map the B-prefixed UI model to its transport
 * model with _mapper, and the GetForEdit-style methods map the received transport model back
 * through MapTo. Deal_AddFileAsync chains upload, AppFile save and deal link in that order and
 * stops at the first failure. OpenByteArrayAsPdf writes PDF bytes to a temp folder and hands the
 * file to the shell.
 */
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;

using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AutoMapper;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Shared.Services;
public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
{
    /// <summary>
    /// Passes every dependency straight to the FileService base and sets up no state of its own in
    /// this part of the class.
    /// </summary>
    public ERPService(IHttpClientFactory factory, AccountStoreBase<BAuthenticatedUser> store, IAppLogger logger, IMapper mapper)
        : base(factory, store, logger, mapper)
    {
    }

    // ════════════════════════════════════════════════════════════════════════
    // Contracts
    // ════════════════════════════════════════════════════════════════════════
    
    #region Contract — Link / Unlink
    public async Task<ApiResult<bool>> Contract_LinkFileAsync(int contractId, int appFileId)
    {
        // The anonymous object takes its property names from the parameters, so renaming
        // contractId or appFileId changes the names sent in the body.
        var result = await PostAsync<bool>(
            Routes.Combine("contractcontroller", "contractlinkfile"),
            new { contractId, appFileId });

        // A failure is only logged here and still returned, so callers must check IsSuccess
        // themselves.
        if (!result.IsSuccess)
            _logger.Warn($"Échec métier Contract_LinkFileAsync : {result.ErrorMessage}");

        return result;
    }
    
    public async Task<ApiResult<bool>> Contract_UnlinkFileAsync(int contractId, int appFileId)
    {
        var result = await PostAsync<bool>(
            Routes.Combine("contractcontroller", "contractunlinkfile"),
            new { contractId, appFileId });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier Contract_UnlinkFileAsync : {result.ErrorMessage}");

        return result;
    }
    #endregion

    #region Contract — Print Preview
    public async Task<ApiResult<ContractPrintPreviewResponse>> Contract_PrintPreviewAsync(BContractToEdit contract)
    {
        // The preview is built from the in-memory contract passed in, mapped to ContractToEdit,
        // not from an id, so unsaved edits appear in it.
        var itemToPrint = _mapper.Map<ContractToEdit>(contract);
        var req = new ContractPrintPreviewRequest { ItemToPrint = itemToPrint };

        var result = await PostAsync<ContractPrintPreviewResponse>(
            Routes.Combine("contractcontroller", "contractprintpreview"), req);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Contract_PrintPreviewAsync : {result.ErrorMessage}");
        }

        return result;
    }
    #endregion
    

    // ════════════════════════════════════════════════════════════════════════
    // Deals
    // ════════════════════════════════════════════════════════════════════════

    #region Deal — Search
    public async Task<ApiResult<DealSearchResponse>> Deal_SearchAsync(DealSearchRequest request, CancellationToken cancelToken = default)
    {
        // Only the two search methods forward a caller's token, which lets a UI abandon an
        // outdated search. The delete methods pass CancellationToken.None, and the remaining
        // methods pass no token.
        var result = await PostAsync<DealSearchResponse>(
            Routes.Combine("dealcontroller", "dealsearch"), request, cancelToken);

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Deal_SearchAsync : {result.ErrorMessage}");
        }

        return result;
    }
    #endregion
    #region Deal — GetForEdit / Edit / Delete
    
    /// <summary>Récupère le détail complet d'une affaire pour l'affichage ou l'édition.</summary>
    public async Task<ApiResult<BDealToEdit>> Deal_GetForEditAsync(int dealId)
    {
        // The id travels as a named parameter in the dictionary, and the server answers with the
        // transport model DealToEdit rather than the UI model.
        var result = await GetAsync<DealToEdit>(
            Routes.Combine("dealcontroller", "dealgetforedit"),
            new Dictionary<string, object?> { ["dealId"] = dealId });

        if (!result.IsSuccess)
        {
            _logger.Warn($"Échec métier Deal_GetForEditAsync (id={dealId}) : {result.ErrorMessage}");
        }

        // Runs after the log line even on failure, so a failed result also goes through MapTo
        // instead of returning early.
        return result.MapTo<DealToEdit, BDealToEdit>(_mapper);
    }

    /// <summary>Crée ou modifie une affaire via le contrôleur dédié.</summary>
    public async Task<ApiResult<int?>> Deal_EditAsync(BDealToEdit deal)
    {
        // The UI model is converted before posting, so only what the mapper carries over reaches
        // the server.
        var itemToSave = _mapper.Map<DealToEdit>(deal);

        var result = await PostAsync<int?>(
            Routes.Combine("dealcontroller", "dealedit"), itemToSave);

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier Deal_EditAsync : {result.ErrorMessage}");

        return result;
    }

        public async Task<ApiResult<DeleteResult?>> Deal_DeleteAsync(int dealId)
        {
            // Like every delete, it goes through DeleteRequest; the outcome comes back as a
            // DeleteResult rather than a bare success flag.
            ApiResult<DeleteResult?> result = await PostAsync<DeleteResult?>(Routes.Combine("dealcontroller", "dealdelete"), new DeleteRequest(dealId), CancellationToken.None);
            // The id is included in the warning so a failed delete can be traced to its deal.
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier Deal_DeleteAsync (id={dealId}) : {result.ErrorMessage}");
            }
            return result;
        }
    #endregion

    #region Deal — Liaison de fichiers
    
    /// <summary>
    /// Lie un fichier déjà présent dans DBFile.AppFile à une affaire.
    /// Utiliser lorsque le fichier a déjà été uploadé (pour les Attachments).
    /// </summary>
    public async Task<ApiResult<bool>> Deal_LinkFileAsync(int dealId, int appFileId)
    {
        // Same anonymous-body pattern as the contract link: property names come from dealId and
        // appFileId.
        var result = await PostAsync<bool>(
            Routes.Combine("dealcontroller", "deallinkfile"),
            new { dealId, appFileId });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier Deal_LinkFileAsync : {result.ErrorMessage}");

        return result;
    }

    /// <summary>
    /// Délie un fichier d'une affaire.
    /// </summary>
    public async Task<ApiResult<bool>> Deal_UnlinkFileAsync(int dealId, int appFileId)
    {
        var result = await PostAsync<bool>(
            Routes.Combine("dealcontroller", "dealunlinkfile"),
            new { dealId, appFileId });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier Deal_UnlinkFileAsync : {result.ErrorMessage}");

        return result;
    }

    /// <summary>
    /// Upload un fichier local, l'enregistre dans AppFile et le lie à l'affaire.
    /// </summary>
    public async Task<ApiResult<int?>> Deal_AddFileAsync(int dealId, string localFilePath)
    {
        // Étape 1 — Upload du fichier vers le serveur
        var uploadResult = await UploadAsync(localFilePath);
        // A success with null Data counts as failure too, because step 2 needs the upload's
        // FileGUID and FileHash. When ErrorMessage is null, a fixed fallback text is used and the
        // upload's StatusCode is kept.
        if (!uploadResult.IsSuccess || uploadResult.Data is null)
        {
            _logger.Warn($"Échec upload fichier pour affaire {dealId} : {uploadResult.ErrorMessage}");
            return ApiResult<int?>.Failure(
                uploadResult.ErrorMessage ?? "Erreur lors de l'upload.",
                uploadResult.StatusCode);
        }

        // Étape 2 — Enregistrement en AppFile
        var saveResult = await AppFile_SaveAsync(new AppFile_SaveRequest
        {
            TempFileGUID = uploadResult.Data.FileGUID,
            OriginalFileName = Path.GetFileName(localFilePath),
            FileHash = uploadResult.Data.FileHash
        });

        // The pattern rejects both a failed save and a null id, and binds the new AppFile id for
        // step 3; for example, Data 42 gives newFileId 42.
        if (!saveResult.IsSuccess || saveResult.Data is not int newFileId)
        {
            _logger.Warn($"Échec enregistrement fichier pour affaire {dealId} : {saveResult.ErrorMessage}");
            return ApiResult<int?>.Failure(
                saveResult.ErrorMessage ?? "Erreur lors de l'enregistrement du fichier.",
                saveResult.StatusCode);
        }

        // Étape 3 — Liaison du fichier à l'affaire
        var linkResult = await Deal_LinkFileAsync(dealId, newFileId);
        // Reaching here means the AppFile record from step 2 already exists and is not removed.
        // The returned failure does not carry newFileId; only the warning does.
        if (!linkResult.IsSuccess)
        {
            _logger.Warn($"Fichier uploadé (id={newFileId}) mais liaison affaire {dealId} échouée : {linkResult.ErrorMessage}");
            return ApiResult<int?>.Failure(
                linkResult.ErrorMessage ?? "Erreur lors de la liaison du fichier.",
                linkResult.StatusCode);
        }

        // On success the caller gets the id of the new AppFile, not a link id.
        return ApiResult<int?>.Ok(newFileId);
    }
    #endregion

    /// <summary>Récupère les affaires situées dans un rayon donné (en km) autour d'une affaire.</summary>
    public async Task<ApiResult<List<DealNearbyResult>>> Deal_GetNearbyAsync(int dealId, double radiusInKm)
    {
        // The radius is sent as a double with the deal id; the nearby search itself runs on the
        // server.
        var result = await GetAsync<List<DealNearbyResult>>(
            Routes.Combine("dealcontroller", "dealgetnearby"),
            new Dictionary<string, object?> { ["dealId"] = dealId, ["radiusInKm"] = radiusInKm });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier Deal_GetNearbyAsync (id={dealId}) : {result.ErrorMessage}");

        return result;
    }

    // ── DealObservation ───────────────────────────────────────────────────────

    /// <summary>Récupère les observations d'une affaire.</summary>
    public async Task<ApiResult<List<DealObservationToList>>> DealObservations_GetByDealIdAsync(int dealId)
    {
        // Returns the list DTO as received, with no mapping to a UI model, unlike
        // DealObservation_GetForEditAsync below.
        var result = await GetAsync<List<DealObservationToList>>(
            Routes.Combine("dealcontroller", "dealobservationsgetbydealid"),
            new Dictionary<string, object?> { ["dealId"] = dealId });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier DealObservations_GetByDealIdAsync (id={dealId}) : {result.ErrorMessage}");

        return result;
    }

    /// <summary>Charge l'observation pour édition et la mappe vers BDealObservationToEdit.</summary>
    public async Task<ApiResult<BDealObservationToEdit>> DealObservation_GetForEditAsync(int id)
    {
        var result = await GetAsync<DealObservationToEdit>(
            Routes.Combine("dealcontroller", "dealobservationgetforedit"),
            new Dictionary<string, object?> { ["id"] = id });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier DealObservation_GetForEditAsync (id={id}) : {result.ErrorMessage}");

        // Same flow as Deal_GetForEditAsync: transport model DealObservationToEdit in,
        // BDealObservationToEdit out.
        return result.MapTo<DealObservationToEdit, BDealObservationToEdit>(_mapper);
    }

    /// <summary>Crée ou met à jour une observation via POST /dealcontroller/dealobservationedit.</summary>
    public async Task<ApiResult<int?>> DealObservation_EditAsync(BDealObservationToEdit observation)
    {
        var itemToSave = _mapper.Map<DealObservationToEdit>(observation);

        var result = await PostAsync<int?>(
            Routes.Combine("dealcontroller", "dealobservationedit"), itemToSave);

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier DealObservation_EditAsync : {result.ErrorMessage}");

        return result;
    }

    /// <summary>Supprime une observation.</summary>
    public async Task<ApiResult<bool>> DealObservation_DeleteAsync(int id)
    {
        // Unlike deal and devis deletes, which POST a DeleteRequest and get a DeleteResult, an
        // observation is removed through DeleteAsync with the id as a parameter and answers with a
        // bool.
        var result = await DeleteAsync<bool>(
            Routes.Combine("dealcontroller", "dealobservationdelete"),
            new Dictionary<string, object?> { ["id"] = id });

        if (!result.IsSuccess)
            _logger.Warn($"Échec métier DealObservation_DeleteAsync (id={id}) : {result.ErrorMessage}");

        return result;
    }

    // ════════════════════════════════════════════════════════════════════════
    // Devis
    // ════════════════════════════════════════════════════════════════════════
    #region Devis — Search
    public async Task<ApiResult<DevisSearchResponse>> Devis_SearchAsync(DevisSearchRequest request, CancellationToken cancelToken = default)
    {
        var result = await PostAsync<DevisSearchResponse>(
            Routes.Combine("deviscontroller", "devissearch"), request, cancelToken);

        if (!result.IsSuccess)
            _logger.Warn($"Échec Devis_SearchAsync : {result.ErrorMessage}");

        return result;
    }
    #endregion
    #region Devis — GetForEdit / Edit / Delete / SetStatut

    public async Task<ApiResult<BDevisToEdit>> Devis_GetForEditAsync(int devisId)
    {
        // The devis id is sent under the name devisId; the result is mapped exactly as in the deal
        // equivalent.
        var result = await GetAsync<DevisToEdit>(
            Routes.Combine("deviscontroller", "devisgetforedit"),
            new Dictionary<string, object?> { ["devisId"] = devisId });

        if (!result.IsSuccess)
            _logger.Warn($"Échec Devis_GetForEditAsync (id={devisId}) : {result.ErrorMessage}");

        return result.MapTo<DevisToEdit, BDevisToEdit>(_mapper);
    }

    /// <summary>
    /// Reads through the devisgetforarchive route, keyed by a sale document id instead of a devis
    /// id, and returns the same BDevisToEdit shape as Devis_GetForEditAsync.
    /// </summary>
    public async Task<ApiResult<BDevisToEdit>> Devis_GetFromArchiveAsync(int saleDocumentId)
    {
        var result = await GetAsync<DevisToEdit>(
            Routes.Combine("deviscontroller", "devisgetforarchive"),
            new Dictionary<string, object?> { ["saleDocumentId"] = saleDocumentId });

        if (!result.IsSuccess)
            _logger.Warn($"Échec Devis_GetFromArchiveAsync (id={saleDocumentId}) : {result.ErrorMessage}");

        return result.MapTo<DevisToEdit, BDevisToEdit>(_mapper);
    }

    public async Task<ApiResult<int?>> Devis_EditAsync(BDevisToEdit devis)
    {
        var itemToSave = _mapper.Map<DevisToEdit>(devis);

        var result = await PostAsync<int?>(
            Routes.Combine("deviscontroller", "devisedit"), itemToSave);

        if (!result.IsSuccess)
            _logger.Warn($"Échec Devis_EditAsync : {result.ErrorMessage}");

        return result;
    }

        public async Task<ApiResult<DeleteResult?>> Devis_DeleteAsync(int devisId)
        {
            // Same DeleteRequest and DeleteResult contract as Deal_DeleteAsync, only routed to the
            // devis controller.
            ApiResult<DeleteResult?> result = await PostAsync<DeleteResult?>(Routes.Combine("deviscontroller", "devisdelete"), new DeleteRequest(devisId), CancellationToken.None);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Devis_DeleteAsync (id={devisId}) : {result.ErrorMessage}");
            }
            return result;
        }

    public async Task<ApiResult<bool>> Devis_SetStatutAsync(int devisId, StatutDevis statut, DateTime statutDate)
    {
        // The status change is sent with GetAsync, not a POST, with its three values as
        // parameters. How the enum and the DateTime are written into the request depends on how
        // GetAsync formats dictionary values.
        var result = await GetAsync<bool>(
            Routes.Combine("deviscontroller", "devissetstatut"),
            new Dictionary<string, object?>
            {
                ["devisId"] = devisId,
                ["statut"] = statut,
                ["statutDate"] = statutDate
            });

        if (!result.IsSuccess)
            _logger.Warn($"Échec Devis_SetStatutAsync : {result.ErrorMessage}");

        return result;
    }
    #endregion
    
    #region Devis — Generate PDF
    public async Task<ApiResult<DevisGenerateResponse>> Devis_GenerateAsync(BDevisToEdit devis)
    {
        // The devis is sent as ItemToSave inside DevisGenerateRequest, so generation works from
        // the current in-memory devis.
        var itemToSave = _mapper.Map<DevisToEdit>(devis);
        var req = new DevisGenerateRequest { ItemToSave = itemToSave };

        var result = await PostAsync<DevisGenerateResponse>(
            Routes.Combine("deviscontroller", "devisgenerate"), req);

        if (!result.IsSuccess)
            _logger.Warn($"Échec Devis_GenerateAsync : {result.ErrorMessage}");

        return result;
    }
    #endregion
    
    /// <summary>
    /// Local helper with no HTTP call: it writes the bytes to disk and opens them with the system's
    /// default handler.
    /// </summary>
    public void OpenByteArrayAsPdf(string fileName, byte[] data)
    {
        // Null or empty data returns silently, with nothing written and nothing logged.
        if (data == null || data.Length == 0) return;
        try
        {
            // GetFileName strips any directory part so the file always lands in tempDir. For
            // example, a name with a folder path and "Devis 12" yields "Devis 12" and then "Devis
            // 12.pdf", while "A.PDF" is kept as is because the test is case-insensitive.
            string safeName = Path.GetFileName(fileName);
            if (!safeName.ToLower().EndsWith(".pdf")) safeName += ".pdf";

            // A dedicated subfolder under the user's temp path keeps these files together.
            string tempDir = Path.Combine(Path.GetTempPath(), "AlteRoERP");
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);

            // Writing the file directly would replace an earlier PDF with the same name, which
            // might still be open.
            string filePath = Path.Combine(tempDir, safeName);
            if (File.Exists(filePath))
            {
                string name = Path.GetFileNameWithoutExtension(safeName);
                // The second name gets the local time appended; "Devis 12.pdf" at 14:05:09 becomes
                // "Devis 12_140509.pdf".
                filePath = Path.Combine(tempDir, $"{name}_{DateTime.Now:HHmmss}.pdf");
            }

            File.WriteAllBytes(filePath, data);
            // UseShellExecute must be true so the operating system opens the PDF with its
            // associated viewer; without it, Process.Start would try to run the file as a program.
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Every exception, from disk I/O or from starting the viewer, is logged and swallowed,
            // so the caller gets no failure signal.
            _logger.Error(ex, "Erreur lors de l'ouverture du PDF : " + ex.Message);
        }
    }
}
