/*
 * Drives the edit dialog for one customer or supplier record, along with its address and contact
 * lists. LoadEntityCoreAsync fetches a record that already has an id and copies its address and
 * contact lists into the two observable collections shown in the tabs. Addresses and contacts can
 * only be added once the record has an id, so a new record has to be saved first. Each add, edit
 * or delete goes through a child dialog or a server call, and ReloadSubListsAsync then refreshes
 * only the lists. A company search service fills the main fields, either from an autocomplete pick
 * or from a direct lookup by identifier or name.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Services.PAPIs;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// ViewModel pour l'édition d'une entité de gestion (Client, Fournisseur, TOUT).
    /// Gère l'édition du tiers ainsi que des listes liées : adresses et contacts.
    /// </summary>
    internal partial class EntityEditViewModel
        : ERPFormViewModelBase<BEntityToEdit>, IDialogResultable<BEntityToEdit>
    {
        #region Vues

        /// <summary>
        /// Fixed strings, separate from the instance Title and Subtitle, which change with the
        /// record being edited.
        /// </summary>
        public static readonly string ViewTitle = "Édition de tiers";
        public static readonly string ViewSubtitle = "Gérez les informations détaillées du client ou fournisseur";

        #endregion

        #region Propriétés UI

        /// <summary>
        /// Titre dynamique de la sous-brique (selon création/modification).
        /// </summary>
        public override string Title => ItemToEdit?.Id > 0
            ? $"Modification : {ItemToEdit?.Name}"
            : "Nouveau tiers";

        /// <summary>
        /// Clé d'icône pour la sous-brique.
        /// </summary>
        public override string IconKey => "AccountEditOutline";

        /// <summary>
        /// Sous-titre dynamique de la sous-brique.
        /// </summary>
        public override string Subtitle => ItemToEdit?.Id > 0
            ? $"Modifiez les informations du tiers {ItemToEdit?.Name}"
            : "Renseignez les informations du nouveau tiers";

        /// <summary>
        /// Indique si le tiers est un client (vs fournisseur).
        /// </summary>
        public bool IsCustomer
        {
            // True only when a record is loaded and its type is Customer, so with no record this
            // reads false.
            get => ItemToEdit?.EbpTypeId == EntityType.Customer;
            set
            {
                // Without a record the assignment is dropped and no change is raised. Setting
                // false always writes Supplier, which replaces any other type value the record
                // held.
                if (ItemToEdit != null)
                {
                    ItemToEdit.EbpTypeId = value ? EntityType.Customer : EntityType.Supplier;
                    OnPropertyChanged(nameof(IsCustomer));
                }
            }
        }

        /// <summary>
        /// Résultat renvoyé à la fenêtre appelante.
        /// </summary>
        BEntityToEdit IDialogResultable<BEntityToEdit>.Result { get; set; }

        /// <summary>
        /// Indique si au moins une adresse est géolocalisée.
        /// </summary>
        public bool HasCoordinates => Addresses.Any(a => a.Latitude.HasValue && a.Longitude.HasValue);

        /// <summary>
        /// Liste des états actifs disponibles.
        /// </summary>
        public List<Tuple<EntityActiveState, string>> ActiveStateItems { get; } = EntityActiveState_GetAll();

        #endregion

        #region Propriétés des listes

        /// <summary>
        /// Collection des adresses (stockées dans l'entité mais gérées séparément).
        /// </summary>
        public ObservableCollection<BAddressToEdit> Addresses { get; } = new ObservableCollection<BAddressToEdit>();

        /// <summary>
        /// Collection des contacts (stockées dans l'entité mais gérées séparément).
        /// </summary>
        public ObservableCollection<BContactToEdit> Contacts { get; } = new ObservableCollection<BContactToEdit>();

        /// <summary>
        /// The source generator turns this field into a SelectedAddress property, and its change
        /// hook below refreshes the edit and delete address commands.
        /// </summary>
        [ObservableProperty]
        private BAddressToEdit? selectedAddress;

        [ObservableProperty]
        private BContactToEdit? selectedContact;

        /// <summary>
        /// Used both by the autocomplete provider built in the constructor and by the explicit
        /// company lookup command.
        /// </summary>
        private readonly IPAPICompanyService _pAPICompanyService;

        #endregion

        #region Constructeur
        public EntityEditViewModel(
            IAppLogger? appLogger,
            IDesktopUIService uiService,
            IERPService? service,
            ERPAccountStore accountStore,
            IPAPICompanyService pAPICompanyService,
            BEntityToEdit instance)
            : base(appLogger, uiService, service, accountStore, instance)
        {
            _pAPICompanyService = pAPICompanyService;

            // Autocomplete source. A blank filter or one shorter than three characters gives an
            // empty list without calling the service, and longer filters ask for at most 10
            // matches. For example, "Ab" returns nothing while "Abc" triggers a search.
            CompanyInfosProvider = new AsyncSuggestionProvider(async (filter) =>
            {
                IEnumerable<PAPICompanyResult> result = Enumerable.Empty<PAPICompanyResult>();
                if (!string.IsNullOrWhiteSpace(filter) && filter.Length >= 3)
                {
                    result = await _pAPICompanyService.SearchAsync(filter, 10);
                }

                // A null answer from the service becomes an empty sequence, so the control is
                // never handed null.
                return result ?? Enumerable.Empty<PAPICompanyResult>();
            });
        }

        #endregion

        #region Initialisation et Chargement

        /// <summary>
        /// Charge les données de l'entité et ses sous-collections (adresses et contacts).
        /// </summary>
        protected override async Task InitializeAsync()
        {
            // Base initialization runs before the record and its sub-lists are loaded.
            await base.InitializeAsync();
            await LoadEntityAsync();
        }

        /// <summary>
        /// Gère les changements de propriétés sur l'entité en cours d'édition.
        /// </summary>
        protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnItemToEditPropertyChanged(e);

            if (e.PropertyName == nameof(BEntityToEdit.EbpTypeId))
            {
                OnPropertyChanged(nameof(IsCustomer));
            }

            // Title and Subtitle both embed Name, so the UI has to re-read them when it changes.
            if (e.PropertyName == nameof(BEntityToEdit.Name))
            {
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Subtitle));
            }

            // Runs on every property change because the add commands depend on Id, and the company
            // lookup command depends on Name, Siret, Siren and VatNumber.
            RefreshCommandsState();
        }

        /// <summary>
        /// Charge l'entité et synchronise les collections ObservableCollection pour l'UI.
        /// </summary>
        protected override async Task<BEntityToEdit?> LoadEntityCoreAsync()
        {
            // Only a record with a positive id is fetched. A new record with a null or zero id
            // skips the server call.
            var result = ItemToEdit?.Id > 0
                ? await _service.Entity_GetForEditAsync(ItemToEdit.Id!.Value)
                : null;

            // On a null, failed or empty answer, the current record is kept (or a blank one is
            // created when there is none), and the collections are left as they were.
            if (result != null && HandleApiResult(result) && result.Data != null)
            {
                RefreshSubLists(result.Data);
                return result.Data;
            }

            return ItemToEdit ?? new BEntityToEdit();
        }

        /// <summary>
        /// Resynchronise les ObservableCollections avec les données de l'entité.
        /// </summary>
        private void RefreshSubLists(BEntityToEdit entity)
        {
            // Both collections are cleared and refilled from the entity's lists so that they
            // mirror it exactly. A null list leaves its collection empty.
            Addresses.Clear();
            if (entity.Addresses != null)
            {
                foreach (var addr in entity.Addresses)
                {
                    Addresses.Add(addr);
                }
            }

            Contacts.Clear();
            if (entity.Contacts != null)
            {
                foreach (var contact in entity.Contacts)
                {
                    Contacts.Add(contact);
                }
            }

            // HasCoordinates is computed from Addresses, so it has to be re-raised after every
            // refill.
            OnPropertyChanged(nameof(HasCoordinates));
            AddAddressCommand.NotifyCanExecuteChanged();
            AddContactCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region Gestion de la persistance (Save)

        /// <summary>
        /// Abstraction de l'enregistrement principal asynchrone de l'entité.
        /// </summary>
        protected override async Task<object?> SaveCoreAsync()
        {
            if (ItemToEdit != null)
            {
                var result = await _service.Entity_EditAsync(ItemToEdit);
                if (result != null && HandleApiResult(result))
                {
                    // The server answers with the record id, which is written back. A new record
                    // then has a positive id, so CanAddAddress and CanAddContact pass from now on.
                    if (result.Data.HasValue)
                    {
                        ItemToEdit.Id = result.Data.Value;
                        ((IDialogResultable<BEntityToEdit>)this).Result = ItemToEdit;
                        // The addresses and contacts are taken back from the server with their ids,
                        // so the next save updates them instead of creating them again.
                        await ReloadSubListsAsync();
                        // The id is returned boxed as the save result.
                        return result.Data.Value;
                    }
                }
            }

            // Null when there is no record, the call fails or no id comes back.
            return null;
        }

        #endregion

        #region Gestion des commandes (RelayCommand)

        /// <summary>
        /// Assure que l'état de la commande d'enregistrement et de suppression est mis à jour.
        /// </summary>
        protected override void RefreshCommandsState()
        {
            base.RefreshCommandsState();
            // The add commands depend on ItemToEdit.Id, and the lookup command depends on the
            // record's identifier fields, so all of them are re-evaluated together with the base
            // commands.
            AddAddressCommand.NotifyCanExecuteChanged();
            AddContactCommand.NotifyCanExecuteChanged();
            TryGetInfosEntrepriseCommand.NotifyCanExecuteChanged();
        }

        #region Commandes des adresses

        partial void OnSelectedAddressChanged(BAddressToEdit? value)
        {
            EditAddressCommand.NotifyCanExecuteChanged();
            DeleteAddressCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// A new address is tied to the record through EntityId, so a record that has not been
        /// saved yet cannot receive any.
        /// </summary>
        private bool CanAddAddress() => ItemToEdit?.Id > 0;

        [RelayCommand(CanExecute = nameof(CanAddAddress))]
        private void AddAddress()
        {
            // CompanyId falls back to 0 when the record is null or has none.
            var newItem = new BAddressToEdit
            {
                EntityId = ItemToEdit?.Id,
                CompanyId = ItemToEdit?.CompanyId ?? 0
            };

            // The child view model is built from the application's service container, with the new
            // item passed as an extra constructor argument.
            var vm = ActivatorUtilities.CreateInstance<AddressEditViewModel>(App.CurrentApp.Services, newItem);
            // After a successful dialog the lists are reloaded without awaiting, and the returned
            // task is discarded.
            UI.OpenWindow<AddressEditView, object?>(
                dialogContent: vm,
                onSuccess: () => _ = ReloadSubListsAsync());
        }

        private bool CanEditAddress() => SelectedAddress != null;

        [RelayCommand(CanExecute = nameof(CanEditAddress))]
        private void EditAddress()
        {
            if (SelectedAddress != null)
            {
                // Only the id is passed on, so changes made in the dialog never touch the row
                // shown in the list. The list changes only through the reload on success.
                var itemCopy = new BAddressToEdit { Id = SelectedAddress.Id };
                var vm = ActivatorUtilities.CreateInstance<AddressEditViewModel>(App.CurrentApp.Services, itemCopy);
                UI.OpenWindow<AddressEditView, object?>(
                    dialogContent: vm,
                    onSuccess: () => _ = ReloadSubListsAsync());
            }
        }

        /// <summary>
        /// Deleting needs a selection with a positive id, which is stricter than editing, where any
        /// selection is enough.
        /// </summary>
        private bool CanDeleteAddress() => SelectedAddress?.Id > 0;

        [RelayCommand(CanExecute = nameof(CanDeleteAddress))]
        private async Task DeleteAddressAsync()
        {
            if (SelectedAddress != null && SelectedAddress.Id.HasValue)
            {
                // The delete call runs right away. The list is reloaded only on success, so a
                // failed call leaves the row in place.
                var result = await _service.Address_DeleteAsync(SelectedAddress.Id.Value);
                // A null result counts as a failure.
                if (result?.IsSuccess ?? false)
                {
                    await ReloadSubListsAsync();
                }
            }
        }

        #endregion

        #region Commandes des contacts

        partial void OnSelectedContactChanged(BContactToEdit? value)
        {
            EditContactCommand.NotifyCanExecuteChanged();
            DeleteContactCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Same rule as for addresses: contacts attach to the record through its id, so the record
        /// must be saved first.
        /// </summary>
        private bool CanAddContact() => ItemToEdit?.Id > 0;

        [RelayCommand(CanExecute = nameof(CanAddContact))]
        private void AddContact()
        {
            var newItem = new BContactToEdit
            {
                EntityId = ItemToEdit?.Id,
                CompanyId = ItemToEdit?.CompanyId ?? 0
            };

            var vm = ActivatorUtilities.CreateInstance<ContactEditViewModel>(App.CurrentApp.Services, newItem);
            UI.OpenWindow<ContactEditView, object?>(
                dialogContent: vm,
                onSuccess: () => _ = ReloadSubListsAsync());
        }

        private bool CanEditContact() => SelectedContact != null;

        [RelayCommand(CanExecute = nameof(CanEditContact))]
        private void EditContact()
        {
            if (SelectedContact != null)
            {
                // As with addresses, only the id goes to the dialog, and the row in the list is
                // replaced only by the reload.
                var itemCopy = new BContactToEdit { Id = SelectedContact.Id };
                var vm = ActivatorUtilities.CreateInstance<ContactEditViewModel>(App.CurrentApp.Services, itemCopy);
                UI.OpenWindow<ContactEditView, object?>(
                    dialogContent: vm,
                    onSuccess: () => _ = ReloadSubListsAsync());
            }
        }

        /// <summary>
        /// A selected contact without a positive id cannot be deleted.
        /// </summary>
        private bool CanDeleteContact() => SelectedContact?.Id > 0;

        [RelayCommand(CanExecute = nameof(CanDeleteContact))]
        private async Task DeleteContactAsync()
        {
            if (SelectedContact != null && SelectedContact.Id.HasValue)
            {
                // On success the whole contact list is re-fetched rather than the row being
                // removed locally.
                var result = await _service.Contact_DeleteAsync(SelectedContact.Id.Value);
                if (result?.IsSuccess ?? false)
                {
                    await ReloadSubListsAsync();
                }
            }
        }

        #endregion

        #region Commande Infos entreprise

        /// <summary>
        /// Set when a suggestion is picked in the autocomplete control. Its change hook copies the
        /// chosen company into the record.
        /// </summary>
        [ObservableProperty] 
        private PAPICompanyResult? selectedCompanyInfo;
        
        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        [ObservableProperty]
        private IAsyncSuggestionProvider companyInfosProvider;

        /// <summary>
        /// The lookup is available as soon as any one of Name, Siret, Siren or VatNumber holds
        /// non-blank text.
        /// </summary>
        private bool CanGetInfosEntreprise() =>
            ItemToEdit != null &&
            (!string.IsNullOrWhiteSpace(ItemToEdit.Name)
             || !string.IsNullOrWhiteSpace(ItemToEdit.Siret)
             || !string.IsNullOrWhiteSpace(ItemToEdit.Siren)
             || !string.IsNullOrWhiteSpace(ItemToEdit.VatNumber));

        partial void OnSelectedCompanyInfoChanged(PAPICompanyResult? value)
        {
            // Clearing the pick to null does nothing, so fields that were already mapped stay as
            // they are.
            if (value is not null && ItemToEdit is not null)
            {
                // The mapping writes into ItemToEdit in place, and the collections are then
                // rebuilt from the record so that the tabs match it.
                BEntityToEdit.MapPapiToEntity(value, ItemToEdit);
                RefreshSubLists(ItemToEdit);
            }
        }

        [RelayCommand(CanExecute = nameof(CanGetInfosEntreprise))]
        private async Task TryGetInfosEntrepriseAsync()
        {
            if (ItemToEdit == null) return;

            // Priorité : SIRET > SIREN > VAT > NAME
            var searchTerm = string.Empty;
            bool isSearchWithName = false;

            // The first non-blank field wins. For example, a record with both Siren and Name
            // filled is searched by Siren only. Only a name search later allows the results to be
            // narrowed.
            if (!string.IsNullOrWhiteSpace(ItemToEdit.Siret))
            {
                searchTerm = ItemToEdit.Siret;
            }
            else if (!string.IsNullOrWhiteSpace(ItemToEdit.Siren))
            {
                searchTerm = ItemToEdit.Siren;
            }
            else if (!string.IsNullOrWhiteSpace(ItemToEdit.VatNumber))
            {
                searchTerm = ItemToEdit.VatNumber;
            }
            else if (!string.IsNullOrWhiteSpace(ItemToEdit.Name))
            {
                searchTerm = ItemToEdit.Name;
                isSearchWithName = true;
            }

            // Reached only when all four fields are blank.
            if (string.IsNullOrEmpty(searchTerm)) return;

            try
            {
                // The finally block resets the busy flag on every exit, including the early return
                // when nothing is found.
                IsBusy = true;
                var results = await _pAPICompanyService.SearchAsync(searchTerm, 10);

                // No match ends quietly, without any warning.
                if (results is null || results.Count == 0)
                {
                    return;
                }

                // Si plusieurs résultats retournés par PAPI
                if (results.Count > 1)
                {
                    if (isSearchWithName)
                    {
                        // Keeps names that start with the term, using a case-sensitive,
                        // current-culture comparison. For example, "Alpha" keeps "Alpha Services"
                        // but drops "Groupe Alpha". If nothing matches, the full list is kept.
                        var filteredResults = results.Where(o => o.NomRaisonSociale?.StartsWith(searchTerm) ?? false).ToList();
        
                        if (filteredResults.Count >= 1)
                        {
                            results = filteredResults;
                        }
                    }
                }

                // Only a single remaining result is applied. Several results, whether from an
                // identifier search or after the name filter, only raise a warning.
                if (results.Count == 1)
                {
                    BEntityToEdit.MapPapiToEntity(results[0], ItemToEdit);
                    RefreshSubLists(ItemToEdit);
                }
                else
                {
                    // Le nom n'a pas permis de sélectionner l'élement unique, il ne faut pas le prendre
                    NotifyWarning("Plusieurs résultats pour la recherche '" + searchTerm + "' !");
                }
            }
            catch (System.Exception ex)
            {
                // Search errors are logged and not shown to the user, and the record stays
                // unchanged.
                Log.Error(ex, "Erreur recherche PAPI");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Reloads the whole record from the server but only takes back the address and contact
        /// lists, into ItemToEdit and the tabs. The edited main fields in ItemToEdit are kept.
        /// </summary>
        private async Task ReloadSubListsAsync()
        {
            // A record without a positive id has no lists on the server to reload.
            if (ItemToEdit?.Id > 0)
            {
                var result = await _service.Entity_GetForEditAsync(ItemToEdit.Id!.Value);
                // A failed or empty fetch leaves both the record's lists and the collections
                // unchanged.
                if (result != null && HandleApiResult(result) && result.Data != null)
                {
                    ItemToEdit.Addresses = result.Data.Addresses;
                    ItemToEdit.Contacts = result.Data.Contacts;
                    RefreshSubLists(ItemToEdit);
                }
            }
        }

        #endregion
    }
}
