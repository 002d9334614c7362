/*
 * Sends invoice view models to the facture controller to generate an invoice or get a print
 * preview. Each method maps the view model to a FactureToEdit DTO, wraps it in the matching
 * request object and posts it. On failure it logs a warning, then hands the ApiResult back
 * unchanged.
 */
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService 
    {
        public async Task<ApiResult<FactureGenerateResponse>> Facture_GenerateAsync(BFactureToEdit facture)
        {
            // The mapper turns the UI-side BFactureToEdit into the shared DTO, and the request
            // carries that DTO rather than the view model.
            FactureToEdit factureToEdit = _mapper.Map<FactureToEdit>(facture);
            var request = new FactureGenerateRequest
            {
                ItemToSave = factureToEdit
            };
            
            var result = await PostAsync<FactureGenerateResponse>(Accecia.Framework.Net.Core.Routes.Combine("facturecontroller", "facturegenerate"), request);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Facture_GenerateAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<FacturePrintPreviewResponse>> Facture_PrintPreviewAsync(BFactureToEdit facture)
        {
            FactureToEdit factureToEdit = _mapper.Map<FactureToEdit>(facture);
            var request = new FacturePrintPreviewRequest
            {
                ItemToPrint = factureToEdit
            };
            
            // No cancellation token is passed here, so a preview in flight cannot be cancelled
            // through this method.
            var result = await PostAsync<FacturePrintPreviewResponse>(Accecia.Framework.Net.Core.Routes.Combine("facturecontroller", "factureprintpreview"), request);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Facture_PrintPreviewAsync : {result.ErrorMessage}");
            }
            return result;
        }

    }
}
