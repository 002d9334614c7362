/*
 * Backs the form that creates or edits a single deal observation. On initialization it loads the
 * entity: an Id above zero fetches the stored observation from the service, while any other value
 * prepares a new one with the current date and the current user. Title and Subtitle apply the same
 * Id check to switch between edit and creation wording. Saving sends the item to the service and
 * returns the resulting id, or null when the call fails.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DealObservationEditViewModel : ERPFormViewModelBase<BDealObservationToEdit>
    {
        #region Variables + prop

        private readonly ERPAccountStore _accountStore;

        /// <summary>
        /// A null or zero Id counts as a new observation; for example, Id 12 shows the edit title.
        /// </summary>
        public override string Title =>
            ItemToEdit?.Id is not null && ItemToEdit.Id.Value > 0
                ? "Modification d'une observation"
                : "Nouvelle observation";

        /// <summary>
        /// The toolkit generates an observable IsReadOnly property from this field, starting at
        /// false.
        /// </summary>
        [ObservableProperty]
        private bool? _isReadOnly = false;

        public override string IconKey => "Pencil";

        public override string Subtitle =>
            ItemToEdit?.Id is not null && ItemToEdit.Id.Value > 0
                ? "Modifiez les informations de l'observation"
                : "Renseignez les informations de la nouvelle observation";

        #endregion

        #region Constructor

        public DealObservationEditViewModel(IAppLogger appLogger,
                                            IDesktopUIService uiService,
                                            IERPService service,
                                            BDealObservationToEdit instance,
                                            ERPAccountStore accountStore)
            : base(appLogger, uiService, service, accountStore, instance)
        {
            // The store is passed to the base as well; it is kept here to fill in the current user
            // on new observations.
            _accountStore = accountStore;
        }

        #endregion

        #region Overrides

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            await LoadEntityAsync();
        }

        protected override async Task<BDealObservationToEdit?> LoadEntityCoreAsync()
        {
            // The pattern matches only a non-null Id greater than 0, which makes the Value access
            // below non-null.
            if (ItemToEdit is { Id: > 0 } existing)
            {
                var result = await _service.DealObservation_GetForEditAsync(existing.Id!.Value);

                // A missing, rejected or empty response results in null instead of an entity.
                if (result is not null && HandleApiResult(result) && result.Data is not null)
                    return result.Data;

                return null;
            }

            // Reuses the instance given by the caller, so any fields it already set remain in
            // place.
            var newObs = ItemToEdit ?? new BDealObservationToEdit();

            // A DateObs left at its default value is set to the current local time, while a date
            // set by the caller is kept.
            if (newObs.DateObs == default)
                newObs.DateObs = System.DateTime.Now;

            // UserId 0 is taken as unset and filled from the logged-in user, along with the name
            // displayed for that user.
            if (newObs.UserId == 0 && _accountStore.CurrentUser is not null)
            {
                newObs.UserId = _accountStore.CurrentUser.Id;
                newObs.UserFullName = _accountStore.CurrentUserDisplay;
            }

            return newObs;
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            int? resultId = null;

            if (ItemToEdit is not null)
            {
                var result = await _service.DealObservation_EditAsync(ItemToEdit);

                // resultId stays null unless the response is accepted and carries an id.
                if (result is not null && HandleApiResult(result)
                    && result.Data.HasValue)
                {
                    resultId = result.Data.Value;
                }
            }

            return resultId;
        }

        #endregion
    }
}
