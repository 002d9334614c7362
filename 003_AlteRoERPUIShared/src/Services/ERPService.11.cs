using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Model.ToPlan;

namespace AlteRo.ERP.UI.Shared.Services;

public partial class ERPService : FileService<BAuthenticatedUser>, IERPService
{
	#region Service : Facture
	/// <summary>
	/// Loads an invoice by its own id for editing. The server model FactureToEdit is mapped to the
	/// client BFactureToEdit before it is returned.
	/// </summary>
	public async Task<ApiResult<BFactureToEdit>> Facture_GetForEditAsync(int factureId)
	{
		var result = await GetAsync<AlteRo.ERP.Shared.Model.FactureToEdit>(
			Routes.Combine("facturecontroller", "facturegetforedit"),
			new Dictionary<string, object?> { ["factureId"] = factureId });
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec Facture_GetForEditAsync (id={factureId}) : {result.ErrorMessage}");
		}
		// Failure is only logged here; the result still goes through MapTo, so callers get the
		// failed ApiResult in the client-side type and must check IsSuccess themselves.
		var resultMapped = result.MapTo<AlteRo.ERP.Shared.Model.FactureToEdit, BFactureToEdit>(_mapper);
		return resultMapped;
	}

	/// <summary>
	/// Loads the same edit model, but keyed by a sale document id, not an invoice id, for the
	/// archive view.
	/// </summary>
	public async Task<ApiResult<BFactureToEdit>> Facture_GetForArchiveAsync(int saleDocumentId)
	{
		var result = await GetAsync<AlteRo.ERP.Shared.Model.FactureToEdit>(
			Routes.Combine("facturecontroller", "facturegetforarchive"),
			new Dictionary<string, object?> { ["saleDocumentId"] = saleDocumentId });
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec Facture_GetForArchiveAsync (id={saleDocumentId}) : {result.ErrorMessage}");
		}
		var resultMapped = result.MapTo<AlteRo.ERP.Shared.Model.FactureToEdit, BFactureToEdit>(_mapper);
		return resultMapped;
	}

	/// <summary>
	/// Maps the client model back to the server FactureToEdit before posting. The returned int? is
	/// whatever id the server sends back for the saved invoice.
	/// </summary>
	public async Task<ApiResult<int?>> Facture_EditAsync(BFactureToEdit facture)
	{
		var item = _mapper.Map<AlteRo.ERP.Shared.Model.FactureToEdit>(facture);
		var result = await PostAsync<int?>(Routes.Combine("facturecontroller", "factureedit"), item);
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec Facture_EditAsync : {result.ErrorMessage}");
		}
		return result;
	}

	/// <summary>
	/// The only call here that takes a CancellationToken, so a search that is no longer needed can
	/// be cancelled.
	/// </summary>
	public async Task<ApiResult<FactureSearchResponse>> Facture_SearchAsync(FactureSearchRequest request, CancellationToken cancelToken)
	{
		var result = await PostAsync<FactureSearchResponse>(
			Routes.Combine("facturecontroller", "facturesearch"), request, cancelToken);
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec Facture_SearchAsync : {result.ErrorMessage}");
		}
		return result;
	}

	public async Task<ApiResult<FacturePrintPreviewResponse>> Facture_PrintPreviewAsync(
		BFactureToEdit facture)
	{
		// Preview and generate send the same mapped invoice, but wrapped differently: ItemToPrint
		// for preview, ItemToSave for generate.
		var fact = _mapper.Map<AlteRo.ERP.Shared.Model.FactureToEdit>(facture);
		var result = await PostAsync<FacturePrintPreviewResponse>(
			Routes.Combine("facturecontroller", "factureprintpreview"),
			new FacturePrintPreviewRequest
			{
				ItemToPrint = fact
			});
		if (!result.IsSuccess)
			_logger.Warn($"Échec Facture_PrintPreviewAsync : {result.ErrorMessage}");
		return result;
	}

	public async Task<ApiResult<FactureGenerateResponse>> Facture_GenerateAsync(
	BFactureToEdit facture)
	{
		var fact = _mapper.Map<AlteRo.ERP.Shared.Model.FactureToEdit>(facture);
		var result = await PostAsync<FactureGenerateResponse>(
			Routes.Combine("facturecontroller", "facturegenerate"),
			new FactureGenerateRequest
			{
				ItemToSave = fact
			});
		if (!result.IsSuccess)
			_logger.Warn($"Échec Facture_GenerateAsync : {result.ErrorMessage}");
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

	#endregion Service : Facture

	#region Service : Intervention
	/// <summary>
	/// Maps the planned intervention to the server model and posts it to the intervention
	/// controller. It returns the int? id sent back by the server.
	/// </summary>
	public async Task<ApiResult<int?>> InterventionToPlan_EditAsync(BInterventionToPlan intervention)
	{
		var item = _mapper.Map<AlteRo.ERP.Shared.Model.InterventionToPlan>(intervention);
		var result = await PostAsync<int?>(Routes.Combine("interventioncontroller", "interventiontoplanedit"), item);
		if (!result.IsSuccess)
		{
			_logger.Warn($"Échec métier edit InterventionToPlan : {result.ErrorMessage}");
		}
		return result;
	}
	#endregion Service : Intervention
}
