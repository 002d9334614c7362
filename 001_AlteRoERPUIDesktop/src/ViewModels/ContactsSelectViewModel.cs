/*
 * Shows the contact list passed to the constructor as a searchable, paged, multi-select dialog and
 * hands back the chosen contacts through Result. Initialization runs the search command once so
 * the list appears straight away. Each search filters the stored list in memory by SearchTerm,
 * ignoring case, then cuts out the requested page. Confirming stores the selection and then calls
 * CloseAction, while cancelling calls CloseAction without touching Result.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    public class ContactSelectSearchResponse : BaseSearchResponse<BContactToEdit>
    {
        // Pas besoin de logique supplémentaire, les propriétés suffisent
    }

    internal partial class ContactsSelectViewModel : ERPListViewModelBase<BContactToEdit, DesktopViewSettings>,
        IDialogResultable<List<BContactToEdit>>
    {
        /// <summary>
        /// Every search reads from this list and never changes it.
        /// </summary>
        private readonly List<BContactToEdit> _allContacts;

        public override string Title => "Sélection des contacts destinataires";
        public override string Subtitle => "Choisissez les contacts à associer";
        public override string IconKey => "FolderOpenOutline";

        public List<BContactToEdit>? Result { get; set; }
        /// <summary>
        /// Defaults to a no-op, so closing before the host assigns a callback does nothing.
        /// </summary>
        public Action CloseAction { get; set; } = () => { };

        public ContactsSelectViewModel(
            IAppLogger logger,
            IDesktopUIService uiService,
            ILocalConfigService<DesktopViewSettings> settingsService,
            IERPService service,
            List<BContactToEdit> contacts) : base(logger, uiService, settingsService, service)
        {
            _allContacts = contacts;
        }

        // 1. INITIALISATION ASYNC
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Lancer la recherche initiale pour afficher la liste
            await SearchCommand.ExecuteAsync(null);
        }

        // 2. RECHERCHE (Simulée côté client puisque la liste est déjà en mémoire)
        protected override async Task<BaseSearchResponse<BContactToEdit>> SearchCoreAsync(System.Threading.CancellationToken cancelToken)
        {
            // A blank or whitespace search term leaves the whole list to be paged.
            IEnumerable<BContactToEdit> results = _allContacts;

            // Filtrage local sur la recherche textuelle
            if (!string.IsNullOrWhiteSpace(SearchTerm))
            {
                results = _allContacts.Where(c =>
                    (c.Name?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (c.FirstName?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (c.Email?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (c.Function?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false));
            }

            // Materialized once, so the count and the page slice come from the same filtered
            // sequence.
            var finalResults = results.ToList();

            // Task.FromResult meets the async signature without real async work. With PageNumber 2
            // and PageSize 20, items 21 to 40 are returned, while TotalItemsCount stays the full
            // filtered count.
            return await Task.FromResult(new ContactSelectSearchResponse
            {
                Items = finalResults.Skip((PageNumber - 1) * PageSize).Take(PageSize).ToList(),
                TotalItemsCount = finalResults.Count
            });
        }

        // 3. ACTIONS
        [RelayCommand]
        private void ConfirmSelection()
        {
            // OfType drops any selected entry that is not a BContactToEdit.
            var selectedContacts = SelectedItems.OfType<BContactToEdit>().ToList();
            if (selectedContacts.Count > 0)
            {
                Result = selectedContacts;
                CloseAction.Invoke();
            }
            else
            {
                // The dialog stays open and Result keeps its previous value.
                NotifyWarning("Veuillez sélectionner au moins un contact.");
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            CloseAction.Invoke();
        }

        // 4. ÉTAT DES COMMANDES
        public override void OnSelectionChanged()
        {
            // Bound controls re-query whether the confirm command can run whenever the selection
            // changes.
            ConfirmSelectionCommand.NotifyCanExecuteChanged();
        }
    }
}
