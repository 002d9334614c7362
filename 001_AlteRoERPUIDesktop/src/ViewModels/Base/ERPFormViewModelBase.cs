/*
 * Base class for edit forms over entities with an id. The constructor stores the ERP service and
 * account store, and it guarantees an item to edit. The class adds a save-and-continue command on
 * top of the base save. It also turns API results into status text and notifications. Subclasses
 * call HandleApiResult after each service call and use its boolean to decide whether the returned
 * data may be trusted.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.Input;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels.Base
{
    internal abstract partial class ERPFormViewModelBase<TEntity> : DesktopFormViewModelBase<TEntity>
        where TEntity : BObjectWithId, new()
    {
        /// <summary>
        /// Re-exposes the base UI service typed as HandyControlUIService; the as-cast yields null
        /// if the injected service is another type.
        /// </summary>
        protected override HandyControlUIService UI => (base.UI as HandyControlUIService)!;

        protected readonly IERPService _service;
        protected readonly ERPAccountStore _accountStore;

        protected ERPFormViewModelBase(IAppLogger logger, IDesktopUIService uiService, IERPService service, ERPAccountStore accountStore, TEntity? instance) : base(logger, uiService)
        {
            _service = service;
            // A null instance becomes a fresh TEntity, so a new-entity form always has a non-null
            // item whose Id is not yet positive.
            ItemToEdit = instance ?? new TEntity();
            _accountStore = accountStore;
        }

        /// <summary>
        /// This command shares CanSave with the plain save, so both commands are enabled and
        /// disabled together.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSave))]
        protected virtual async Task SaveAndContinueAsync()
        {
            // StayOnSuccess is raised only for the duration of this save, and finally resets it
            // even if the save throws, so a later plain save sees it false.
            StayOnSuccess = true;
            try
            {
                await SaveCommand.ExecuteAsync(null);
            }
            finally
            {
                StayOnSuccess = false;
            }
        }

        protected override void RefreshCommandsState()
        {
            base.RefreshCommandsState();
            // The generated SaveAndContinueCommand is re-evaluated here alongside the base
            // commands so it follows CanSave.
            SaveAndContinueCommand.NotifyCanExecuteChanged();
        }

        protected virtual bool HandleApiResult<TResult>(ApiResult<TResult> result)
        {
            if (result.IsSuccess)
            {
                // On success any earlier error status is cleared.
                Status = null!;
                return true;
            }
            else
            {
                Status = result.ErrorMessage ?? "Une erreur inconnue est survenue.";

                // For example, 401 reports "Session expirée !", 400 sends the error with the
                // form's MessageToken, and any other code such as 500 shows Status as a plain
                // notification.
                switch (result.StatusCode)
                {
                    case 401:
                        NotifyError("Session expirée !");
                        break;
                    case 403:
                        NotifyError("Accès refusé !");
                        break;
                    case 400:
                        NotifyError("Données non valides !", messageToken: MessageToken);
                        break;
                    default:
                        Notify(Status);
                        break;
                }
            }
            return false;
        }
    }
}
