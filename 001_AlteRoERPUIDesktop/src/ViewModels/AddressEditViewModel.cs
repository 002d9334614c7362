/*
 * Backs the form for creating or editing an address, kept in ItemToEdit, with a combo box of three
 * address types that stays in step with its EbpTypeId both ways. Initialization runs the base
 * setup, then loads the entity: it is fetched from the service when it has a positive Id, and
 * otherwise the supplied instance is kept. Saving sends ItemToEdit to the service and returns the
 * value it reports. A command fills latitude and longitude from a geocoding call on street, zip
 * code and city.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Controls;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.ComponentModel;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class AddressEditViewModel : ERPFormViewModelBase<BAddressToEdit>
    {
        /// <summary>
        /// Backing field for the selected type. Code that syncs from the entity writes this field
        /// directly, so the generated change hook, which copies the type back into ItemToEdit, does
        /// not run.
        /// </summary>
        [ObservableProperty]
        private AddressTypeFilterItem? _selectedAddressTypeItem;

        // ✅ En-tête
        public override string Title => ItemToEdit?.Id > 0 ? "Modifier l'adresse" : "Nouvelle adresse";
        public override string IconKey => "AccountEditOutline";
        /// <summary>
        /// Id is read through ?., so a missing entity or a null Id counts as new and gets the
        /// creation wording.
        /// </summary>
        public override string Subtitle => ItemToEdit?.Id > 0
            ? "Modifiez les informations de l'adresse"
            : "Renseignez les informations de la nouvelle adresse";

        /// <summary>
        /// Filled once in the constructor. The first entry, General, is the fallback whenever
        /// EbpTypeId matches none of the entries.
        /// </summary>
        public List<AddressTypeFilterItem> AddressTypeItems { get; }

        public AddressEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            ERPAccountStore accountStore,
            BAddressToEdit instance)
            : base(appLogger, uiService, service, accountStore, instance)
        {
            AddressTypeItems =
            [
                new(AddressType.General, "Générale"),
                new(AddressType.Invoicing, "Facturation"),
                new(AddressType.Delivery, "Livraison"),
            ];
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await LoadEntityAsync();
        }

        // ✅ Synchroniser le ComboBox quand l'entité est mise à jour
        protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnItemToEditPropertyChanged(e);
            if (e.PropertyName == nameof(BAddressToEdit.EbpTypeId))
            {
                // Compares as int because the entity stores the type as a number. A null
                // ItemToEdit or an unlisted value such as 7 selects General and leaves EbpTypeId
                // unchanged.
                _selectedAddressTypeItem = AddressTypeItems
                    .FirstOrDefault(i => (int)i.EbpTypeId == ItemToEdit?.EbpTypeId)
                    ?? AddressTypeItems[0];
                // Raised by hand because assigning the field bypasses the generated setter and its
                // notification.
                OnPropertyChanged(nameof(SelectedAddressTypeItem));
            }
        }

        protected override async Task<BAddressToEdit> LoadEntityCoreAsync()
        {
            // A null ItemToEdit, or an Id that is null or not above zero, skips the service call
            // and leaves result null.
            var result = ItemToEdit != null && ItemToEdit.Id > 0
                ? await _service.Address_GetForEditAsync(ItemToEdit.Id.Value)
                : null;

            // Fetched data is used only when HandleApiResult accepts the response and it carries
            // data. Otherwise the code falls through to the local instance.
            if (result != null && HandleApiResult(result) && result.Data != null)
            {
                SyncTypeItem((AddressType)result.Data.EbpTypeId);
                return result.Data;
            }

            // Falls back to the passed instance, or a fresh one if there is none, and still aligns
            // the combo box with its type.
            var newAddress = ItemToEdit ?? new BAddressToEdit();
            SyncTypeItem((AddressType)newAddress.EbpTypeId);
            return newAddress;
        }

        private void SyncTypeItem(AddressType ebpTypeId)
        {
            _selectedAddressTypeItem = AddressTypeItems.FirstOrDefault(i => i.EbpTypeId == ebpTypeId)
                ?? AddressTypeItems[0];
            OnPropertyChanged(nameof(SelectedAddressTypeItem));
        }

        protected override async Task<object> SaveCoreAsync()
        {
            if (ItemToEdit != null)
            {
                var result = await _service.Address_EditAsync(ItemToEdit);
                // Returns the value reported by Address_EditAsync only when HandleApiResult
                // accepts it and it has a value. Any other outcome, including a null ItemToEdit,
                // yields null.
                if (result != null && HandleApiResult(result) && result.Data.HasValue)
                    return result.Data.Value;
            }
            return null;
        }

        // ✅ GÉOCODAGE ADRESSE
        [RelayCommand]
        private async Task GeocodeAsync()
        {
            if (ItemToEdit == null) return;

            // Construction de l'adresse de recherche
            var searchAddress =
                $"{ItemToEdit.Address1} {ItemToEdit.ZipCode} {ItemToEdit.City}".Trim();

            // If Address1, ZipCode and City are all empty, the joined text trims to nothing, so
            // the warning shows and no call is made.
            if (string.IsNullOrWhiteSpace(searchAddress))
            {
                Growl.Warning("Veuillez saisir une adresse avant de géolocaliser.", MessageToken);
                return;
            }

            try
            {
                // ✅ On appelle le service centralisé pour plus de propreté
                var res = await _service.Address_GeocodeAsync(searchAddress);

                // Checks only IsSuccess and data. The coordinates are written into ItemToEdit
                // alone and are sent to the service on the next save.
                if (res != null && res.IsSuccess && res.Data != null)
                {
                    ItemToEdit.Latitude = res.Data.Latitude;
                    ItemToEdit.Longitude = res.Data.Longitude;
                    Growl.Success("Coordonnées récupérées avec succès !", MessageToken);
                }
                else
                {
                    Growl.Warning("Aucune coordonnée trouvée pour cette adresse.", MessageToken);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the call are logged and shown as an error message instead of
                // escaping the command.
                Log.Error(ex, "Erreur lors du géocodage");
                Growl.Error($"Erreur de géolocalisation : {ex.Message}", MessageToken);
            }
        }

        // ✅ Combobox type d'adresse
        partial void OnSelectedAddressTypeItemChanged(AddressTypeFilterItem? value)
        {
            // Runs when the selection changes. A null selection or a missing entity leaves
            // EbpTypeId as it is.
            if (ItemToEdit != null && value != null)
                ItemToEdit.EbpTypeId = (int)value.EbpTypeId;
        }
    }
}
