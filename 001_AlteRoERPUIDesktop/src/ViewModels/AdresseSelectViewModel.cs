/*
 * Provides a dialog for picking one address from a list handed in at construction, with search and
 * paging done in memory rather than through the service. Initialization runs the base setup and
 * then executes the search command once to fill the first page. Choosing an item stores it in
 * Result and invokes CloseAction. Cancelling only invokes CloseAction, so Result keeps whatever it
 * already held.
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

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    // ✅ Classe de réponse minimale
    public class AdresseSearchResponse : BaseSearchResponse<BAddressToEdit>
    {

    }

    // ✅ ViewModel
    internal partial class AdresseSelectViewModel : ERPListViewModelBase<BAddressToEdit, DesktopViewSettings>, IDialogResultable<BAddressToEdit>
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy. Searches read it and never modify it.
        /// </summary>
        private readonly List<BAddressToEdit> _allAddresses;

        public override string Title => "Sélection d'une adresse";
        public override string Subtitle => "Choisissez une adresse dans la liste";
        public override string IconKey => "FolderOpenOutline";

        public BAddressToEdit Result { get; set; }
        /// <summary>
        /// Defaults to a no-op, so the commands can call it before a host assigns a real close
        /// action.
        /// </summary>
        public Action CloseAction { get; set; } = () => { };

        public AdresseSelectViewModel(
            IAppLogger logger,
            IDesktopUIService uiService,
            ILocalConfigService<DesktopViewSettings> settingsService,
            IERPService service,
            List<BAddressToEdit> addresses)
            : base(logger, uiService, settingsService, service)
        {
            _allAddresses = addresses;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<BAddressToEdit>> SearchCoreAsync(CancellationToken cancelToken)
        {
            var filtered = _allAddresses;

            // Case-insensitive substring match on Address1, City or ZipCode, where a null field
            // counts as no match. A blank term keeps the full list.
            if (!string.IsNullOrWhiteSpace(SearchTerm))
            {
                filtered = filtered
                    .Where(a =>
                        (a.Address1?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (a.City?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (a.ZipCode?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false)
                        )
                    .ToList();
            }

            // Paging is 1-based: PageNumber 2 with PageSize 10 skips 10 and takes the next 10.
            // TotalItemsCount is the filtered count before paging.
            return await Task.FromResult(new AdresseSearchResponse
            {
                Items = [.. filtered.Skip((PageNumber - 1) * PageSize).Take(PageSize)],
                TotalItemsCount = filtered.Count
            });
        }

        [RelayCommand]
        private void SelectItem(BAddressToEdit item)
        {
            // An item passed as the command parameter wins over the current SelectedItem. If both
            // are null, nothing is set and the dialog stays open.
            var selected = item ?? SelectedItem;
            if (selected != null)
            {
                Result = selected;
                CloseAction();
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // Result is left untouched, so a cancelled dialog reports whatever was selected
            // before, or null if nothing was.
            CloseAction();
        }

        public override void OnSelectionChanged()
        {

        }

        public string GetFormattedAddress(BAddressToEdit address)
        {
            var lines = new List<string>();

            if (!string.IsNullOrEmpty(address.Address1))
                lines.Add(address.Address1);

            if (!string.IsNullOrEmpty(address.Address2))
                lines.Add(address.Address2);

            if (!string.IsNullOrEmpty(address.Address3))
                lines.Add(address.Address3);

            if (!string.IsNullOrEmpty(address.Address4))
                lines.Add(address.Address4);

            // The zip/city line is always added here; if both are missing it is a single space,
            // which the filter below removes.
            lines.Add($"{address.ZipCode} {address.City}");

            // Blank entries are dropped before joining with newlines. For example, Address1 "A",
            // zip "1" and city "B" give "A\n1 B".
            return string.Join("\n", lines.Where(l => !string.IsNullOrWhiteSpace(l)));
        }
    }
}
