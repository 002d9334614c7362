using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services.Interface;
using Accecia.Framework.Net.UI.WPF.Services.Interface;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.Input;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Extensions;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Windows;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
{
    /// <summary>
    /// Resolves each linked id into its display item with one lookup per id. When the lookup finds
    /// nothing, the selection is set to null.
    /// </summary>
    protected override async Task OnDataLoadedAsync(BDevisToEdit data)
    {
        if (data.EntityId_Contractant.HasValue)
        {
            var searchResult = await _service.Entity_SearchAsync(new EntitySearchRequest
            {
                CompanyId = data.CompanyId,
                EntityIdsToSearch = [data.EntityId_Contractant.Value]
            });
            data.SelectedEntity_Contractant = searchResult?.Data?.Items?.FirstOrDefault();
        }

        if (data.EntityId_Facture.HasValue)
        {
            var searchResult = await _service.Entity_SearchAsync(new EntitySearchRequest
            {
                CompanyId = data.CompanyId,
                EntityIdsToSearch = [data.EntityId_Facture.Value]
            });
            data.SelectedEntity_Facture = searchResult?.Data?.Items?.FirstOrDefault();
        }

        if (data.EntityId_Livraison.HasValue)
        {
            var searchResult = await _service.Entity_SearchAsync(new EntitySearchRequest
            {
                CompanyId = data.CompanyId,
                EntityIdsToSearch = [data.EntityId_Livraison.Value]
            });
            data.SelectedEntity_Livraison = searchResult?.Data?.Items?.FirstOrDefault();
        }

        if (data.DealId.HasValue)
        {
            var searchResult = await _service.Deal_SearchAsync(new DealSearchRequest
            {
                CompanyId = data.CompanyId,
                DealIdsToSearch = [data.DealId.Value]
            });
            data.SelectedDeal = searchResult?.Data?.Items?.FirstOrDefault();
        }
    }

    private async Task RefreshSelectedDeal()
    {
        // Without a linked deal there is nothing to reload and the busy flag is left untouched.
        if (ItemToEdit?.DealId == null) return;

        IsBusy = true;
        try
        {
            var dealDto = await _service.Deal_GetForEditAsync(ItemToEdit.DealId.Value);
            // On a failed or empty response the current selection is kept as it is.
            if (dealDto?.IsSuccess == true && dealDto.Data != null)
            {
                ItemToEdit.SelectedDeal = new DealToList
                {
                    Id = dealDto.Data.Id ?? 0,
                    CompanyId = dealDto.Data.CompanyId,
                    EbpId = dealDto.Data.EbpId,
                    Caption = dealDto.Data.Caption,
                    DealDate = dealDto.Data.DealDate,
                    PredictedCosts = dealDto.Data.PredictedCosts,
                    PredictedSales = dealDto.Data.PredictedSales
                };
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Writes the generated quote PDF to the temp folder and opens a pre-filled email draft with it
    /// attached. Does nothing when there is no quote or no PDF bytes, and nothing when the company
    /// report settings come back without data.
    /// </summary>
    private async Task Cmd_EmailDevisToContractant(DevisGenerateResponse data)
    {
        if (ItemToEdit == null || data.OriginalReportData == null) return;

        // Loads the company's email template for report type 2. Its subject and body override the
        // built-in French defaults when set.
        var reportDto = await _service.CompanyReport_GetForEditAsync(ItemToEdit.CompanyId, 2);

        if (reportDto?.Data != null)
        {
            var rpt = reportDto.Data;
            // Every [NUM_DOC] placeholder is replaced with the quote number, or removed when the
            // quote has no number.
            string subject = (rpt.EmailSubject ?? "Votre facture [NUM_DOC]")
                .Replace("[NUM_DOC]", ItemToEdit.NumeroDevis ?? "");

            string body = (rpt.EmailBody ?? "Bonjour,\n\nVeuillez trouver ci-joint votre facture [NUM_DOC].\n\nCordialement,")
                .Replace("[NUM_DOC]", ItemToEdit.NumeroDevis ?? "");

            string recipient = string.Empty;

            if (string.IsNullOrEmpty(recipient))
            {
                var entityResult = await _service.Entity_GetForEditAsync(ItemToEdit.EntityId_Contractant ?? 0);
                // Takes the first contact of the contracting party that has an email address. With
                // no such contact the recipient stays null and the draft opens without one.
                recipient = entityResult?.Data?.Contacts?.FirstOrDefault(c => !string.IsNullOrEmpty(c.Email))?.Email;
            }

            // The file is named after the quote number, so generating the same quote again
            // overwrites the earlier temp file.
            string pdfPath = Path.Combine(Path.GetTempPath(), ItemToEdit.NumeroDevis + ".pdf");
            await File.WriteAllBytesAsync(pdfPath, data.OriginalReportData);

            try
            {
                // Only a failure to open the draft is reported to the user. Errors while loading
                // data or writing the PDF propagate to the caller.
                MailHelper.OpenCleanEml(recipient, subject, body, new List<string> { pdfPath });
            }
            catch (Exception ex)
            {
                NotifyError($"Erreur lors de l'ouverture du client mail : {ex.Message}");
            }
        }
    }
}
