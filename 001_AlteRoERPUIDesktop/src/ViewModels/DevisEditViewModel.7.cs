using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF;
using Accecia.Framework.Net.UI.WPF.Base;
using Accecia.Framework.Net.UI.WPF.Controls;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DevisEditViewModel: ERPFormViewModelBase<BDevisToEdit>
    {
        /// <summary>
        /// Loads the chosen contracting party, resolves one of its addresses, and stores that
        /// address id and its formatted header on the quote. The id and the header are always set
        /// or cleared together.
        /// </summary>
        protected override async Task OnSelectContractantCommandAsync()
        {
            // Without a contracting party id nothing is loaded and the stored address and header
            // stay as they are.
            if (this.ItemToEdit == null || this.ItemToEdit.EntityId_Contractant == null)
                return;

            // The finally block resets IsBusy even if the service call or the dialog throws.
            try
            {
                this.IsBusy = true;

                var lResult = await this._service.Entity_GetForEditAsync(this.ItemToEdit.EntityId_Contractant.Value);

                // A failed or empty result leaves the stored address, the header and the displayed
                // name unchanged.
                if (lResult?.IsSuccess == true && lResult.Data is not null)
                {
                    var selectedEntity = lResult.Data;

                    BAddressToEdit? selectedAddress = null;

                    if (selectedEntity.Addresses?.Count > 1)
                    {
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, args: new object[] { selectedEntity.Addresses });
                        // The user picks an address only when there are several. If the dialog
                        // returns null, the address id already stored on the quote is used,
                        // provided it still belongs to this party.
                        selectedAddress = await this.UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(dlg);

                        // If no address selected but entity has an AddressId stored, try to find it
                        if (selectedAddress == null && this.ItemToEdit.AddressId_Contractant.HasValue)
                        {
                            selectedAddress = selectedEntity.Addresses.FirstOrDefault(o => o.Id == this.ItemToEdit.AddressId_Contractant.Value);
                        }
                    }
                    else if (selectedEntity.Addresses?.Count == 1)
                    {
                        selectedAddress = selectedEntity.Addresses.First();
                    }
                    else if (selectedEntity.Addresses?.Any() == true)
                    {
                        selectedAddress = selectedEntity.Addresses?.FirstOrDefault(o => o.IsMainContractor) ??
                                          selectedEntity.Addresses?.First();
                    }

                    if (selectedAddress is not null)
                    {
                        // The id is written before the header so both describe the same address.
                        this.ItemToEdit.AddressId_Contractant = selectedAddress.Id;

                        // This view model is created with an empty list only to reuse its header
                        // formatting, so the stored header matches what the dialog shows.
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, args: new object[] { new System.Collections.Generic.List<BAddressToEdit>() });

                        this.ItemToEdit.EntityEntete_Contractant = dlg.GetFormattedAddress(selectedAddress);
                    }
                    else
                    {
                        // With no addresses, or no choice and no matching stored id, both values
                        // are cleared so no header from another address remains.
                        this.ItemToEdit.AddressId_Contractant = null;
                        this.ItemToEdit.EntityEntete_Contractant = null;
                    }

                    // This runs after the address fields are written, so it reads the updated
                    // quote. The name is refreshed only afterwards.
                    await this.LoadSelectedEntityAsync(this.ItemToEdit);

                    this.UpdateSelectedEntityName();
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Same steps as for the contracting party, applied to the billing party and its
        /// AddressId_Facture and EntityEntete_Facture fields.
        /// </summary>
        protected override async Task OnSelectFactureCommandAsync()
        {
            if (this.ItemToEdit == null || this.ItemToEdit.EntityId_Facture == null)
                return;

            try
            {
                this.IsBusy = true;

                var lResult = await this._service.Entity_GetForEditAsync(this.ItemToEdit.EntityId_Facture.Value);

                if (lResult?.IsSuccess == true && lResult.Data is not null)
                {
                    var selectedEntity = lResult.Data;

                    BAddressToEdit? selectedAddress = null;

                    if (selectedEntity.Addresses?.Count > 1)
                    {
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, args: new object[] { selectedEntity.Addresses });
                        // If the dialog returns null, the stored billing address id is used when
                        // it still belongs to this party.
                        selectedAddress = await this.UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(dlg);

                        // If no address selected but entity has an AddressId stored, try to find it
                        if (selectedAddress == null && this.ItemToEdit.AddressId_Facture.HasValue)
                        {
                            selectedAddress = selectedEntity.Addresses.FirstOrDefault(o => o.Id == this.ItemToEdit.AddressId_Facture.Value);
                        }
                    }
                    else if (selectedEntity.Addresses?.Count == 1)
                    {
                        selectedAddress = selectedEntity.Addresses.First();
                    }
                    else if (selectedEntity.Addresses?.Any() == true)
                    {
                        selectedAddress = selectedEntity.Addresses?.FirstOrDefault(o => o.IsMainInvoicing) ??
                                          selectedEntity.Addresses?.First();
                    }

                    if (selectedAddress is not null)
                    {
                        this.ItemToEdit.AddressId_Facture = selectedAddress.Id;

                        // This view model is created with an empty list only to reuse its header
                        // formatting.
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, args: new object[] { new System.Collections.Generic.List<BAddressToEdit>() });

                        this.ItemToEdit.EntityEntete_Facture = dlg.GetFormattedAddress(selectedAddress);
                    }
                    else
                    {
                        // Both values are cleared together so the id and the header never
                        // disagree.
                        this.ItemToEdit.AddressId_Facture = null;
                        this.ItemToEdit.EntityEntete_Facture = null;
                    }

                    await this.LoadSelectedEntityAsync(this.ItemToEdit);

                    this.UpdateSelectedEntityName();
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }
    }
}
