/*
 * Edit form for one article: it loads the article and the list of article families, saves the
 * article, and manages families and attached files. InitializeAsync runs the base setup, then
 * fetches families, then loads the entity. Files can only be attached once the article has a
 * positive Id, so saving writes the returned Id back and re-evaluates AddFile. Family changes made
 * in child windows reload the family list and broadcast an EntityChangedMessage. Attachment
 * changes either reload the list from the server or edit Attachments in place.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.ViewModels.Catalog;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class ArticleEditViewModel : ERPFormViewModelBase<BArticleToEdit>
    {
        #region Propriétés

        /// <summary>
        /// Source for the family picker. LoadFamiliesAsync replaces it as a whole, and a failed
        /// fetch leaves the previous value unchanged.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<ArticleFamilyToList>? _families;

        /// <summary>
        /// An Id that is null or ≤ 0 means an unsaved article. For example, Id 0 gives "Nouvel
        /// article", while Id 12 with Caption "Vis" gives "Article : Vis".
        /// </summary>
        public override string Title =>
            ItemToEdit?.Id is null or <= 0 ? "Nouvel article" : "Article : " + ItemToEdit?.Caption;

        public override string IconKey => "Pencil";

        /// <summary>
        /// Uses the same new-article test as Title, but an existing article shows its EbpId instead
        /// of its caption.
        /// </summary>
        public override string Subtitle =>
            ItemToEdit?.Id is null or <= 0
                ? "Renseigner le nouvel article"
                : "Modifier l'article " + ItemToEdit?.EbpId;

        /// <summary>
        /// Selected row in the attachment list. The CanExecute checks of the download and unlink
        /// commands read this value.
        /// </summary>
        [ObservableProperty]
        private AppFileInfoToList? selectedAttachment;

        /// <summary>
        /// Generated change hook that re-evaluates the two commands whose availability depends on
        /// the selection.
        /// </summary>
        partial void OnSelectedAttachmentChanged(AppFileInfoToList? value)
        {
            DownloadFileCommand.NotifyCanExecuteChanged();
            UnlinkFileCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Get-only bound collection. It is cleared and refilled, or has single items removed, so
        /// the same instance stays bound.
        /// </summary>
        public ObservableCollection<AppFileInfoToList> Attachments { get; } = new();

        #endregion

        public ArticleEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            ERPAccountStore accountStore,
            BArticleToEdit instance
            )
            : base(
                  appLogger,
                  uiService,
                  service,
                  accountStore,
                  instance)
        {
        }

        #region Initialisation

        /// <summary>
        /// Families are fetched before the entity. AddFile is re-evaluated afterwards because
        /// CanAddFile reads the Id that loading may have set.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await LoadFamiliesAsync();

            await LoadEntityAsync();
            AddFileCommand.NotifyCanExecuteChanged();
        }

        private async Task LoadFamiliesAsync()
        {
            // Company id 0 is sent when no current company is selected. On failure nothing is
            // shown here and Families keeps its old value.
            var apiResult = await _service.ArticleFamily_SearchAsync(_accountStore.CurrentCompany?.Id ?? 0);
            if (apiResult.IsSuccess)
            {
                Families = apiResult.Data;
            }
        }

        #endregion

        #region Chargement des Attachments

        /// <summary>
        /// Refills the existing collection instead of replacing it, then refreshes the download and
        /// unlink states for the new contents.
        /// </summary>
        private void RefreshAttachments(IEnumerable<AppFileInfoToList> attachments)
        {
            Attachments.Clear();
            foreach (var att in attachments)
            {
                Attachments.Add(att);
            }
            DownloadFileCommand.NotifyCanExecuteChanged();
            UnlinkFileCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region Family Commands

        [RelayCommand]
        private void AddFamily()
        {
            // The new family is tied to the current company, or to company 0 if there is none.
            var newFamily = new BFamilleArticleToEdit { CompanyId = _accountStore.CurrentCompany?.Id ?? 0 };
            var vm = ActivatorUtilities.CreateInstance<ArticleFamilleEditViewModel>(App.CurrentApp.Services, newFamily);
            UI.OpenWindow<ArticleFamilleEditView, object>(vm, onOk: async () =>
            {
                // The saved family is assigned only if the article has no family yet, so an
                // existing choice is never overwritten.
                if (vm.ItemToEdit?.Id != null && ItemToEdit?.ArticleFamilyId == null)
                {
                    ItemToEdit!.ArticleFamilyId = vm.ItemToEdit.Id;
                }
                await LoadFamiliesAsync();
                // Tells other listeners that families changed after the local list has been
                // reloaded.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFamilleArticleToEdit>());
            });
        }

        [RelayCommand]
        private void EditFamily()
        {
            if (ItemToEdit?.ArticleFamilyId == null)
            {
                NotifyWarning("Veuillez d'abord sélectionner une famille à modifier.");
                return;
            }

            // Identifies the family to edit by its Id alone.
            var familyToEdit = new BFamilleArticleToEdit { Id = ItemToEdit.ArticleFamilyId.Value };
            var vm = ActivatorUtilities.CreateInstance<ArticleFamilleEditViewModel>(App.CurrentApp.Services, familyToEdit);
            UI.OpenWindow<ArticleFamilleEditView, object>(vm, onOk: async () =>
            {
                await LoadFamiliesAsync();
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFamilleArticleToEdit>());
            });
        }

        [RelayCommand]
        private async Task DeleteFamilyAsync()
        {
            if (ItemToEdit?.ArticleFamilyId == null)
            {
                NotifyWarning("Veuillez d'abord sélectionner une famille à supprimer.");
                return;
            }

            // The caption for the confirmation comes from the loaded list. If the family is not in
            // it, for example because Families is null after a failed fetch, the method returns
            // silently.
            var selectedFamily = Families?.FirstOrDefault(f => f.Id == ItemToEdit.ArticleFamilyId);
            if (selectedFamily == null) return;

            var confirmed = await UI.ConfirmAsync<ValidationDialogView>(
                $"Supprimer la famille '{selectedFamily.Caption}' ?",
                vm =>
                {
                    vm.IconValidationKey = "DeleteAlertOutline";
                    vm.LabelForValidation = "Supprimer !";
                });

            if (!confirmed) return;

            var result = await _service.ArticleFamily_DeleteAsync(selectedFamily.Id);
            if (result?.IsSuccess == true)
            {
                // A successful call whose result is not Delete is reported as the family being
                // used by articles. A failed or null result shows nothing here.
                if (result.Data == Accecia.Framework.Net.Core.Model.Enums.DeleteResult.Delete)
                {
                    NotifySuccess("Famille supprimée.");
                    // Clears the article's reference so it no longer points at the removed family.
                    ItemToEdit.ArticleFamilyId = null;
                    await LoadFamiliesAsync();
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFamilleArticleToEdit>());
                }
                else
                {
                    NotifyError("Impossible de supprimer cette famille : elle est utilisée par des articles.");
                }
            }
        }

        #endregion

        protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnItemToEditPropertyChanged(e);

            // Title and Subtitle are computed, so they have to be raised by hand when Caption or
            // the external id changes.
            if (e.PropertyName is nameof(ItemToEdit.Caption) or nameof(ItemToEdit.EbpId))
            {
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Subtitle));
            }
        }

        protected override async Task<BArticleToEdit> LoadEntityCoreAsync()
        {
            // Only a saved article is fetched. A new article keeps its current instance, or gets a
            // fresh empty one if ItemToEdit is null.
            if (ItemToEdit?.Id > 0)
            {
                var apiResult = await _service.Article_GetForEditAsync(ItemToEdit.Id.Value);
                // If the call fails, HandleApiResult rejects it, or Data is null, control falls
                // through to the current ItemToEdit and Attachments is not touched.
                if (apiResult is not null && HandleApiResult(apiResult) && apiResult.Data is { } data)
                {
                    RefreshAttachments(data.Attachments);
                    return data;
                }
            }
            // Fallback used for new articles and for any fetch that did not return data.
            return ItemToEdit ?? new BArticleToEdit();
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            // Returns the saved Id, or null when there is nothing to save, the call fails, or Data
            // carries no Id.
            if (ItemToEdit is not null)
            {
                var apiResult = await _service.Article_EditAsync(ItemToEdit);
                if (apiResult is not null and { } result && HandleApiResult(apiResult))
                {
                    if (result.Data.HasValue)
                    {
                        // Writing the Id back is what enables file attachment. For example, a new
                        // article saved as 42 gets Id 42, and CanAddFile becomes true.
                        ItemToEdit.Id = result.Data.Value;
                        AddFileCommand.NotifyCanExecuteChanged();
                        return result.Data.Value;
                    }
                }
            }

            return null;
        }

        protected override void RefreshCommandsState()
        {
            // Adds AddFile to the commands the base class refreshes.
            base.RefreshCommandsState();
            AddFileCommand.NotifyCanExecuteChanged();
        }

        #region File Commands

        /// <summary>
        /// Attaching needs a persisted article: a null, 0 or negative Id returns false.
        /// </summary>
        private bool CanAddFile() => ItemToEdit?.Id > 0;

        [RelayCommand(CanExecute = nameof(CanAddFile))]
        private async Task AddFileAsync()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Sélectionner un fichier à joindre",
                Filter = "Tous les fichiers (*.*)|*.*",
                Multiselect = false
            };

            // ShowDialog returns bool?, so both cancel (false) and null exit before the busy flag
            // is set.
            if (dialog.ShowDialog() != true) return;

            string filePath = dialog.FileName;
            IsBusy = true;

            try
            {
                // Uploads the chosen file for this article. IsBusy is reset in finally even if
                // this throws.
                var apiResult = await _service.Article_AddFileAsync(ItemToEdit!.Id!.Value!, filePath);
                if (apiResult?.IsSuccess == true)
                {
                    // The list is reloaded from the server rather than appended locally. If the
                    // reload brings no attachments, the old list stays and success is still
                    // reported.
                    var refreshed = await _service.Article_GetForEditAsync(ItemToEdit!.Id!.Value!);
                    if (refreshed?.Data?.Attachments != null)
                    {
                        RefreshAttachments(refreshed.Data.Attachments);
                    }
                    NotifySuccess("Fichier ajouté avec succès.");
                }
                else
                {
                    NotifyError($"Erreur lors de l'ajout du fichier : {apiResult?.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                NotifyError($"Erreur lors de l'ajout du fichier : {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Entry point for dropped files. A null or empty array does nothing, and an unsaved
        /// article only gets a warning.
        /// </summary>
        public async Task AddDroppedFilesAsync(string[] filePaths)
        {
            if (filePaths == null || filePaths.Length == 0) return;
            if (!CanAddFile())
            {
                NotifyWarning("Veuillez d'abord enregistrer l'article avant de lui associer des fichiers.");
                return;
            }
            IsBusy = true;
            try
            {
                int successCount = 0;
                foreach (var filePath in filePaths)
                {
                    // Paths that are not existing files, such as directories, are skipped silently
                    // and not counted.
                    if (!System.IO.File.Exists(filePath)) continue;
                    
                    var apiResult = await _service.Article_AddFileAsync(ItemToEdit!.Id!.Value!, filePath);
                    // Each failure is reported on its own and the loop continues. With three files
                    // and one failure, the user sees one error and then "2 fichier(s) ajouté(s)".
                    if (apiResult?.IsSuccess == true)
                        successCount++;
                    else
                        NotifyError($"Erreur lors de l'ajout du fichier '{System.IO.Path.GetFileName(filePath)}' : {apiResult?.ErrorMessage}");
                }

                // The list is reloaded once after the loop, and only if at least one upload
                // succeeded.
                if (successCount > 0)
                {
                    var refreshed = await _service.Article_GetForEditAsync(ItemToEdit!.Id!.Value!);
                    if (refreshed?.Data?.Attachments != null)
                        RefreshAttachments(refreshed.Data.Attachments);
                        
                    NotifySuccess($"{successCount} fichier(s) ajouté(s) avec succès.");
                }
            }
            catch (Exception ex)
            {
                NotifyError($"Erreur lors de l'import des fichiers : {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanDownloadFile() => SelectedAttachment != null;

        [RelayCommand(CanExecute = nameof(CanDownloadFile))]
        private async Task DownloadFileAsync()
        {
            // Guards against the selection being cleared between the CanExecute check and the
            // call.
            if (SelectedAttachment is null) return;
            
            IsBusy = true;
            try
            {
                // A missing name becomes an empty string and a missing extension defaults to
                // ".pdf".
                await _service.DownloadAndOpenFileAsync(SelectedAttachment.AppFileId, SelectedAttachment.Name ?? string.Empty, SelectedAttachment.Extension ?? ".pdf");
            }
            catch (Exception ex)
            {
                NotifyError($"Erreur lors du téléchargement : {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Also requires a saved article, because its Id is sent with the unlink request.
        /// </summary>
        private bool CanUnlinkFile() => SelectedAttachment != null && ItemToEdit?.Id > 0;

        [RelayCommand(CanExecute = nameof(CanUnlinkFile))]
        private async Task UnlinkFileAsync()
        {
            if (SelectedAttachment is null) return;

            try
            {
                var apiResult = await _service.Article_UnlinkFileAsync(ItemToEdit!.Id!.Value!, SelectedAttachment.AppFileId);
                if (apiResult?.IsSuccess == true)
                {
                    // Removes the item from the local list instead of reloading from the server.
                    // This changes the list the selection was taken from.
                    Attachments.Remove(SelectedAttachment);
                    NotifySuccess("Fichier délié.");
                }
                else
                {
                    NotifyError($"Erreur lors de la suppression du lien : {apiResult?.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                NotifyError($"Erreur lors de la suppression du lien : {ex.Message}");
            }
        }

        /// <summary>
        /// Extensions are matched after ToLower and must include the leading dot. ".JPG" gives
        /// "image/jpeg", while "jpg" or any unknown extension falls to "application/octet-stream".
        /// </summary>
        private static string GetMimeType(string extension)
        {
            return extension.ToLower() switch
            {
                ".pdf" => "application/pdf",
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ".txt" => "text/plain",
                ".zip" => "application/zip",
                _ => "application/octet-stream"
            };
        }

        #endregion
    }
}
