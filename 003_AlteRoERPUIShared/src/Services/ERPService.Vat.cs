using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService : IERPService
    {
        // ============================================================
        // VAT — Sociétés assujetties à la TVA
        //
        // Tous les appels REST utilisent le préfixe 'vatcontroller'
        // explicitement, car {controller} dans les routes API est
        // toujours résolu côté serveur comme l'entité métier
        // (Vat, ChantierAC, Client, etc.) et NON comme le nom de
        // l'outil fonctionnel.
        // Cf. [[REGLE_PREFIXE_API]] dans docs/VAT/.
        // ============================================================

        /// <summary>
        /// Recherche paginée des sociétés VAT. Critères : CPonly,
        /// TypeCompanyId, AFCOperateur, searchkeywords.
        /// </summary>
        public async Task<ApiResult<VatSearchResponse>> Vat_SearchAsync(
            VatSearchRequest request
            , CancellationToken cancelToken = default)
        {
            // Failed searches are logged and still returned, so callers must check IsSuccess
            // themselves.
            var result = await base.PostAsync<VatSearchResponse>(Routes.Combine("vatcontroller", "vatsearch"), request, cancelToken);
            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Vat_SearchAsync : {result.ErrorMessage}");
            return result;
        }

        /// <summary>
        /// Création ou mise à jour complète d'une société VAT.
        /// Si VatId == 0 côté client, le serveur INSERT.
        /// </summary>
        public async Task<ApiResult<int?>> Vat_EditAsync(BVatToEdit vat)
        {
            // The server receives the shared VatToEdit DTO, not the client edit model, so mapping
            // must happen before posting.
            var dto = _mapper.Map<AlteRo.ERP.Shared.Model.VatToEdit>(vat);
            // Unlike the search, this call takes no cancellation token and cannot be cancelled by
            // the caller.
            var result = await base.PostAsync<int?>(Routes.Combine("vatcontroller", "vatedit"), dto);
            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Vat_EditAsync : {result.ErrorMessage}");
            return result;
        }

        /// <summary>
        /// Suppression d'une société VAT, côté serveur selon les règles :
        /// 
        /// 1. Si Vat est utilisé par au moins l'un des ChantierAC suivants :
        ///      BOut_Vat, BoutFrais_Vat, ReferenceDocument_Vat, BonLivraison_Vat,
        ///      BonReception_Vat, VATEvolutions, Commande_ChantierAC.Vat
        ///    → ERPErrorCode.VAT_IN_USE_CANNOT_DELETE
        ///
        /// 2. Sinon si Vat existe → suppression physique, retour Deleted
        /// 3. Sinon (Vat inconnu)                        → NotFound
        /// </summary>
        public async Task<ApiResult<DeleteResult?>> Vat_DeleteAsync(int vatId)
        {
            // The id travels wrapped in a DeleteRequest body, not as a query parameter.
            var req = new DeleteRequest(vatId);
            var result = await base.PostAsync<DeleteResult?>(Routes.Combine("vatcontroller", "vatdelete"), req);
            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Vat_DeleteAsync (id={vatId}) : {result.ErrorMessage}");
            return result;
        }

        /// <summary>
        /// Récupère les données nécessaires pour éditer une société VAT.
        /// </summary>
        public async Task<ApiResult<BVatToEdit>> Vat_GetForEditAsync(int vatId)
        {
            // This is a GET, so the id is sent as the 'vatId' query parameter; that name must
            // match the server.
            var result = await GetAsync<AlteRo.ERP.Shared.Model.VatToEdit>(
                Routes.Combine("vatcontroller", "vatgetforedit"),
                new Dictionary<string, object> { ["vatId"] = vatId });
            if (!result.IsSuccess)
                _logger.Warn($"Échec métier Vat_GetForEditAsync (id={vatId}) : {result.ErrorMessage}");
            // The warning is logged before mapping, and MapTo is applied whether or not the call
            // succeeded.
            return result.MapTo<AlteRo.ERP.Shared.Model.VatToEdit, BVatToEdit>(_mapper);
        }
    }
}
