/*
 * Lists the current company's articles, filtered by the selected article families, and manages
 * both articles and families through edit windows and delete confirmations. Initialization loads
 * the families first and then runs the search. SearchCoreAsync builds its request from the base
 * request, the current company id and the ids of the selected families. Any change to
 * SelectedFamilies starts a new search through the CollectionChanged handler, which
 * LoadFamiliesAsync detaches while it rebuilds the selection from the freshly loaded instances.
 * Edit windows broadcast EntityChangedMessage through the WeakReferenceMessenger, and the Receive
 * handlers re-run the search, reloading the families too for family messages.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Data;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.ViewModels.Catalog;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using Accecia.Framework.Net.UI.Core.Messages;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// ViewModel pour la liste des articles (Catalogue Produits).
    /// </summary>
    internal partial class ArticlesListViewModel : ERPListViewModelBase<ArticleToList, DesktopViewSettings>,IRecipient<EntityChangedMessage<BArticleToEdit>>, IRecipient<EntityChangedMessage<BFamilleArticleToEdit>>
    {
        /// <summary>
        /// Titre de la vue.
        /// </summary>
        public static readonly string ViewTitle = "Articles";
        /// <summary>
        /// Supplies the current company; wherever CurrentCompany is null, 0 is used as the company
        /// id.
        /// </summary>
        private readonly ERPAccountStore _accountStore;
        /// <summary>
        /// Titre affiché en haut de la navigation.
        /// </summary>
        public override string Title => ViewTitle; 
        /// <summary>
        /// Sous-titre affiché en haut de la page.
        /// </summary>
        public override string Subtitle => "Catalogue des articles"; 
        /// <summary>
        /// Clé d'icône.
        /// </summary>
        public override string IconKey => "TagOutline";
        /// <summary>
        /// The ObservableProperty attribute generates an ArticleFamilies property that raises
        /// change notifications. It holds the last successful family search result and stays null
        /// until the first success.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<ArticleFamilyToList>? _articleFamilies;
        /// <summary>
        /// The same collection instance is kept for the view model's lifetime and exposed by
        /// SelectedFamilies. Every add, remove or clear on it starts a search while the handler is
        /// attached.
        /// </summary>
        private readonly ObservableCollection<ArticleFamilyToList> _selectedFamilies = new();
        /// <summary>
        /// Constructeur principal avec injection de dépendances (DI).
        /// </summary>
        public ArticlesListViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
            // Attached here so that every selection change made after construction re-runs the
            // article search.
            _selectedFamilies.CollectionChanged += SelectedFamilies_CollectionChanged;
        }
        /// <summary>
        /// Méthode d'initialisation : charge les familles puis les articles.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Families are loaded before the first search; at this point the selection is still
            // empty, so the first search sends an empty family id array.
            await LoadFamiliesAsync();
            await SearchCommand.ExecuteAsync(null);
        } 
        /// <summary>
        /// Méthode implémentant la recherche des articles.
        /// </summary>
        protected override async Task<BaseSearchResponse<ArticleToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var _request = BuildBaseRequest<ArticleSearchRequest>();
            // Without a current company the request carries company id 0.
            _request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            // Selecting families with ids 3 and 7 sends [3, 7]; an empty selection sends an empty
            // array.
            _request.ArticleFamilyIds = SelectedFamilies.Select(o => o.Id).ToArray();

            var _result=await _service.Article_SearchAsync(_request, cancelToken);
            // HandleApiResult decides success; on failure null is returned instead of data.
            if (HandleApiResult(_result))
            {
                return _result.Data;
            }
            return null;
        }
        /// <summary>
        /// Méthode de mise à jour de l’état des commandes.
        /// </summary>
        public override void OnSelectionChanged()
        {
            // Both CanEdit and CanDeleteSelection depend on SelectedItem, so their commands must
            // be re-queried whenever the selection changes.
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        public ObservableCollection<ArticleFamilyToList> SelectedFamilies => _selectedFamilies;

        /// <summary>
        /// Reloads the families and keeps the selection by id rather than by instance. Example:
        /// with ids 2 and 5 selected, a reload that returns only id 2 leaves the new instance of 2
        /// selected and drops 5. This method never starts a search itself; callers that need one
        /// run it afterwards.
        /// </summary>
        private async Task LoadFamiliesAsync()
        {
            // 1. Sauvegarder la sélection actuelle avant le chargement
            var currentSelectedIds = SelectedFamilies.Select(f => f.Id).ToList();

            var result = await _service.ArticleFamily_SearchAsync(_accountStore.CurrentCompany?.Id ?? 0);
            if (result.IsSuccess)
            {
                ArticleFamilies = result.Data;

                // 2. Restaurer la sélection en se basant sur les IDs et les nouvelles instances
                var familiesToReselect = ArticleFamilies.Where(f => currentSelectedIds.Contains(f.Id)).ToList();

                // Detached so that Clear and each Add do not each start a search; reselecting two
                // families would otherwise trigger three searches.
                _selectedFamilies.CollectionChanged -= SelectedFamilies_CollectionChanged;
                _selectedFamilies.Clear();
                foreach (var family in familiesToReselect)
                {
                    _selectedFamilies.Add(family);
                }
                _selectedFamilies.CollectionChanged += SelectedFamilies_CollectionChanged;
            }
            else
            {
                // On failure ArticleFamilies and the selection are left as they were.
                HandleApiResult(result);
            }
        }

        /// <summary>
        /// Uses the synchronous Execute, so the search is started without being awaited, once per
        /// change notification.
        /// </summary>
        private void SelectedFamilies_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Déclenche la recherche lorsque la sélection change
            SearchCommand.Execute(null);
        }

        [RelayCommand]
        private void AddFamily()
        {
            // A new family is created for the current company.
            var toEditEntity = new BFamilleArticleToEdit()
            {
                CompanyId = _accountStore.CurrentCompany?.Id ?? 0
            };

            var vm = ActivatorUtilities.CreateInstance<ArticleFamilleEditViewModel>(App.CurrentApp.Services, toEditEntity);

            // The callback passed as the last argument reloads the families so that the list
            // reflects the edit.
            UI.OpenWindow<ArticleFamilleEditView, object?>(vm, null, false, async () =>
            {
                await LoadFamiliesAsync(); // RECHARGE LES FAMILLES
            });
        }

        [RelayCommand]
        private void EditFamily()
        {
            // Exactly one family must be selected; zero or several selected families only produce
            // a warning.
            if (SelectedFamilies.Count != 1)
            {
                NotifyWarning("Veuillez sélectionner une seule famille à modifier.");
                return;
            }

            var familyToEdit = SelectedFamilies.First();
            var toEditEntity = new BFamilleArticleToEdit()
            {
                Id = familyToEdit.Id
            };

            var vm = ActivatorUtilities.CreateInstance<ArticleFamilleEditViewModel>(App.CurrentApp.Services, toEditEntity);

            UI.OpenWindow<ArticleFamilleEditView, object?>(vm, null, false, async () =>
            {
                await LoadFamiliesAsync(); // RECHARGE LES FAMILLES
                // Sent after the reload. If this instance is registered for family messages, its
                // Receive handler reloads the families again and then searches.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFamilleArticleToEdit>());

            });
        }

        /// <summary>
        /// Gère la suppression de la famille sélectionnée.
        /// </summary>
        [RelayCommand]
        private async Task DeleteFamilyAsync()
        {
            // Same single-selection rule as EditFamily.
            if (SelectedFamilies.Count != 1)
            {
                base.NotifyWarning("Veuillez sélectionner une seule famille à supprimer.");
                return;
            }
            var family = SelectedFamilies.First();
            if (await base.UI.ConfirmAsync<ValidationDialogView>($"Supprimer la famille '{family.Caption}' ?", (vm) =>
            {
                vm.IconValidationKey = "DeleteAlertOutline";
                vm.LabelForValidation = "Supprimer !";
            }))
            {
                var result = await _service.ArticleFamily_DeleteAsync(family.Id); // Appel du service pour supprimer la famille
                // A null or unsuccessful result produces no notification here.
                if (result?.IsSuccess == true)
                {
                    // Any DeleteResult other than Success is reported as the family being in use
                    // by articles.
                    if (result.Data == DeleteResult.Success)
                    {
                        base.NotifySuccess("Famille supprimée."); // Notification de succès
                        await LoadFamiliesAsync(); // RELOAD FAMILIES
                        // The deleted family may have been in the filter, so the articles are searched again.
                        await SearchCommand.ExecuteAsync(null);
                    }
                    else
                    {
                        base.NotifyError("Impossible de supprimer cette famille : elle est utilisée par des articles."); // Notification d'erreur
                    }
                }
            }
        }
        /// <summary>
        /// Vérifie si l'opération d'ajout est autorisée.
        /// </summary>
        /// <returns>True si l'ajout est valide.</returns>
        private bool CanAdd()
        {
            // AddCommand never has NotifyCanExecuteChanged called in this class, so this check is
            // not re-queried later from here.
            return _service != null; // Seule condition : le service doit être initialisé
        }
        /// <summary>
        /// Commande d'ajout d'un article.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            // A new article is created for the current company.
            var toEditEntity = new BArticleToEdit()
            {
                CompanyId = _accountStore.CurrentCompany?.Id ?? 0
            };

            var vm = ActivatorUtilities.CreateInstance<ArticleEditViewModel>(App.CurrentApp.Services, toEditEntity);

            // Rather than searching directly, the callback broadcasts an article change message,
            // which reaches this list and any other registered recipient.
            UI.OpenWindow<ArticleEditView, object?>(vm, null, false, () =>
            {
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BArticleToEdit>());
            });
        }
        /// <summary>
        /// Vérifie si l'opération de modification est autorisée.
        /// </summary>
        /// <returns>True si un élément est sélectionné.</returns>
        private bool CanEdit()
        {
            return SelectedItem != null;
        }
        /// <summary>
        /// Commande d’édition de l'article sélectionné.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            // Repeats the CanEdit check because Execute can still be called directly while the
            // command is disabled.
            if (SelectedItem != null)
            {
                // Only the Id of the selected row is passed to the edit view model.
                var toEditEntity = new BArticleToEdit()
                {
                    Id = SelectedItem.Id,
                };

                var vm = ActivatorUtilities.CreateInstance<ArticleEditViewModel>(App.CurrentApp.Services, toEditEntity);

                UI.OpenWindow<ArticleEditView, object?>(vm, null, false, () =>
                {
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BArticleToEdit>());
                });
            }
        }

        private bool CanDeleteSelection()
        {
            return SelectedItem != null;
        }
        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem != null)
            {
                // The configure delegate customizes the dialog's icon and button label before it
                // is shown.
                if (await base.UI.ConfirmAsync<ValidationDialogView>($"Supprimer l'article '{SelectedItem.Caption}' ?", (vm) =>
                {
                    vm.IconValidationKey = "DeleteAlertOutline";
                    vm.LabelForValidation = "Supprimer !";
                }))
                {
                    // IsBusy covers only the delete call itself, not the confirmation dialog or
                    // the refresh that follows.
                    IsBusy = true;
                    var result = await _service.Article_DeleteAsync(SelectedItem.Id);
                    IsBusy = false;
                    if (result?.IsSuccess == true)
                    {
                        // Any other DeleteResult is reported as the article still being
                        // referenced.
                        if (result.Data == DeleteResult.Success)
                        {
                            NotifySuccess("Article supprimé.");
                            // The list is refreshed only after a successful delete.
                            await SearchCommand.ExecuteAsync(null);
                        }
                        else
                        {
                            NotifyError("Impossible de supprimer cet article : il est référencé.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IRecipient.Receive returns void, so the handler is async void and the sender does not
        /// wait for the search to finish.
        /// </summary>
        public async void Receive(EntityChangedMessage<BArticleToEdit> message)
        {
            await SearchCommand.ExecuteAsync(null);

        }

        public async void Receive(EntityChangedMessage<BFamilleArticleToEdit> message)
        {
            // Rechargement complet pour s'assurer que la liste des familles est à jour
            await LoadFamiliesAsync();
            // Runs after the families have been reloaded, so the search uses the ids of the
            // rebuilt selection.
            await SearchCommand.ExecuteAsync(null);
        }
    }
}
