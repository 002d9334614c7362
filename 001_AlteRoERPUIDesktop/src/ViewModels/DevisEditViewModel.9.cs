using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.Input;
using GongSolutions.Wpf.DragDrop;
using HandyControl.Controls;
using HandyControl.Data;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
{

    async Task ShowDialogToSelectAddressAsync()
    {
        // Nothing is loaded or changed without a delivery customer, and IsBusy is never set.
        if (ItemToEdit?.EntityId_Livraison == null) return; // Impossible de choisir une adresse de livraison si le client n'est pas sélectionné

        IsBusy= true;

        // The finally block resets IsBusy even if loading the customer or the dialog throws.
        try
        {
            // Charge le client
            BAddressToEdit? selectedAddressLivraison = null;


            // ConfigureAwait(true) keeps the continuation on the UI thread, which the dialog and
            // the ItemToEdit updates below need.
            var resultSelectedEntity = await _service.Entity_GetForEditAsync(ItemToEdit.EntityId_Livraison.Value).ConfigureAwait(true);

            // If the load fails or returns no data, the quote's delivery address and header stay
            // as they are.
            if (resultSelectedEntity?.IsSuccess == true && resultSelectedEntity.Data is not null)
            {
                BEntityToEdit selectedEntity = resultSelectedEntity.Data;

                //  Un peu de logique : dans certains cas, on affichera un dialog à l'utilisateur pour qu'il choisisse l'adresse.
                //      Dans les autres cas, on choisit soit la seule adresse, soit l'adresse principale, soit l'adresse déjà indiquée dans le devis si elle existe.
                if (selectedEntity.Addresses?.Count > 1)
                {
                    // Plusieurs adresses, on affiche une vue à l'utilisateur pour qu'il choisisse l'adresse.
                    var vm = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services
                            , selectedEntity.Addresses
                            );
                    selectedAddressLivraison = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(vm).ConfigureAwait(true);
                    // A null result means the dialog was closed without a choice. The current
                    // address is kept only if it still belongs to this customer; otherwise the
                    // address is cleared below.
                    if (selectedAddressLivraison == null && ItemToEdit.AddressId_Livraison != null) //Utilisateur a cliqué sur x : on prend l'adresse courante qu'il y a déjà dans le bdevistoedit
                    {
                        selectedAddressLivraison = selectedEntity.Addresses.FirstOrDefault(o => o.Id == ItemToEdit.AddressId_Livraison.Value); // On prend l'adresse courante du devis.
                    }

                }
                else if (selectedEntity.Addresses?.Count == 1)
                {
                    // A single address is taken without asking the user.
                    selectedAddressLivraison = selectedEntity.Addresses.First();
                }
                else if (selectedEntity.Addresses?.Any() == true)
                {
                    selectedAddressLivraison = selectedEntity.Addresses.FirstOrDefault(o => o.IsMainDelivery == true) ?? selectedEntity.Addresses.First();
                }

                if (selectedAddressLivraison != null)
                {
                    // The id and the formatted header are set together so they always describe the
                    // same address.
                    ItemToEdit.AddressId_Livraison = selectedAddressLivraison.Id;
                    // The instance is built only to call GetFormattedAddress, so an empty list is
                    // enough.
                    var vm = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services
                            , new List<BAddressToEdit>() // Pas besoin de liste vu qu'on utilise simplement GetFormattedAddress.
                            );
                    ItemToEdit.EntityEntete_Livraison = vm.GetFormattedAddress(selectedAddressLivraison);
                }
                else // Aucune adresse retenue : on efface l'adresse de livraison
                {
                    ItemToEdit.AddressId_Livraison = null;
                    ItemToEdit.EntityEntete_Livraison = null;
                }

                // This runs after the address is settled, so the reload and the displayed name see
                // the final values.
                await LoadSelectedEntityAsync(ItemToEdit).ConfigureAwait(true);
                UpdateSelectedEntityName();
            }
        }
        finally
        {
            IsBusy = false;
        }



    }

    private async Task OpenSelectedAttachmentAsync()
    {
        if (SelectedAttachment != null && ItemToEdit?.Id > 0)
        {
        }
    }


}
