/*
 * Edit form for an article family. On initialization the form loads an existing family from the
 * API by id, or else keeps the in-memory item and stamps it with a company. Saving sends the whole
 * item to ArticleFamily_EditAsync and writes the returned id back onto the item. That id then also
 * flips Title and Subtitle from the "new" wording to the "edit" wording.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels.Catalog
{
    internal class ArticleFamilleEditViewModel : ERPFormViewModelBase<BFamilleArticleToEdit>
    {
        /// <summary>
        /// Id is nullable: null or 0 gives the "Nouvelle" title, while an Id of 12 gives "Famille :
        /// " followed by the Caption.
        /// </summary>
        public override string Title =>
            ItemToEdit?.Id > 0
                ? $"Famille : {ItemToEdit?.Caption}"
                : $"Nouvelle famille d'article";
        public override string Subtitle =>
           ItemToEdit?.Id > 0
                ? $"Modifier la famille d'article"
                : $"Renseigner la nouvelle famille";

        public ArticleFamilleEditViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ERPAccountStore accountStore, BFamilleArticleToEdit instance) : base(logger, uiService, service, accountStore, instance)
        {
        }

        protected override async Task InitializeAsync()
        {
            // Base initialization runs before the entity is loaded.
            await base.InitializeAsync();

            await LoadEntityAsync();
        }

        protected override async Task<BFamilleArticleToEdit> LoadEntityCoreAsync()
        {
            var instance = ItemToEdit;

            // A null Id compares as not greater than 0, so new items skip the API call.
            if (instance?.Id > 0)
            {
                var result = await _service.ArticleFamily_GetForEditAsync(instance.Id.Value);
                // A null result, a failed result (already reported by HandleApiResult) or null
                // Data all fall through to return the current item unchanged.
                if (result is not null && HandleApiResult(result) && result.Data is not null)
                    return result.Data;
            }

            // A brand-new family without a company is stamped with the current company, or 0 when
            // no company is selected.
            if (ItemToEdit.Id is not > 0 && ItemToEdit.CompanyId == 0)
                ItemToEdit.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            return ItemToEdit;
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            // With no item, nothing is sent and null is returned.
            if (ItemToEdit is not null)
            {
                var apiResult = await _service.ArticleFamily_EditAsync(ItemToEdit);
                if (apiResult is not null)
                {
                    if (HandleApiResult(apiResult))
                    {
                        if (apiResult.Data.HasValue)
                        {
                            // Writing the id back makes the item count as existing, so Title
                            // switches to "Famille : …" after a first save.
                            ItemToEdit.Id = apiResult.Data.Value;
                            return apiResult.Data.Value;
                        }
                    }
                }
            }

            // A failed save, or one that returns no id, yields a boxed null int? as the result
            // object.
            return default(int?);
        }
    }
}
