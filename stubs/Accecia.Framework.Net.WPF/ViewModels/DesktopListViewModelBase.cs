// Stand-in for the in-house Accecia framework: the base of the list screens (Accecia.Framework.Net.UI.WPF.ViewModels).
using System.Collections;
using System.Collections.ObjectModel;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Accecia.Framework.Net.UI.WPF.ViewModels
{
    /// <summary>
    /// A searchable, paged list. <see cref="SearchCommand"/> asks <see cref="SearchCoreAsync"/>
    /// for the page <see cref="PageNumber"/> of <see cref="PageSize"/> items and shows it in
    /// <see cref="CurrentItems"/>. Page size and sort come from the user's list settings.
    /// A list that implements <see cref="IRecipient{TMessage}"/> is registered with
    /// <see cref="WeakReferenceMessenger.Default"/> for those messages.
    /// </summary>
    public abstract partial class DesktopListViewModelBase<TEntity, TSettings> : DesktopViewModelBase
        where TEntity : class, new()
        where TSettings : ListViewConfigBase, new()
    {
        private const int DefaultPageSize = 50;

        /// <summary>The user's settings for this list, as read when the list was built.</summary>
        protected TSettings Settings { get; }

        protected DesktopListViewModelBase()
            : base(new NLogAdapter(nameof(DesktopListViewModelBase<TEntity, TSettings>)), null!)
        {
            Settings = new TSettings();
            RegisterRecipients();
        }

        protected DesktopListViewModelBase(IAppLogger logger, IDesktopUIService uiService, ILocalConfigService<TSettings> settingsService)
            : base(logger, uiService)
        {
            Settings = settingsService.Get() ?? new TSettings();
            RegisterRecipients();
        }

        [ObservableProperty]
        private TEntity? selectedItem;

        /// <summary>The items selected in the view (several when it allows it); kept in step by the view.</summary>
        public IList SelectedItems { get; } = new ObservableCollection<object>();

        [ObservableProperty]
        private ObservableCollection<TEntity> currentItems = new();

        [ObservableProperty]
        private string? searchTerm;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PageCount))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        private int pageSize = DefaultPageSize;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand), nameof(PreviousPageCommand))]
        private int pageNumber = 1;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PageCount))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        private int totalItemsCount;

        [ObservableProperty]
        private string? sortMember;

        [ObservableProperty]
        private bool isAscending = true;

        public int PageCount => PageSize > 0 ? Math.Max(1, (TotalItemsCount + PageSize - 1) / PageSize) : 1;

        [RelayCommand]
        private async Task SearchAsync(CancellationToken cancelToken)
        {
            IsBusy = true;
            try
            {
                var response = await SearchCoreAsync(cancelToken);
                if (response == null)
                    return;
                CurrentItems = new ObservableCollection<TEntity>(response.Items ?? new List<TEntity>());
                TotalItemsCount = response.TotalItemsCount;
            }
            catch (OperationCanceledException) when (cancelToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name} : recherche impossible");
                NotifyError("La recherche a échoué.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanGoToNextPage() => PageNumber < PageCount;

        [RelayCommand(CanExecute = nameof(CanGoToNextPage))]
        private Task NextPageAsync()
        {
            PageNumber++;
            return SearchCommand.ExecuteAsync(null);
        }

        private bool CanGoToPreviousPage() => PageNumber > 1;

        [RelayCommand(CanExecute = nameof(CanGoToPreviousPage))]
        private Task PreviousPageAsync()
        {
            PageNumber--;
            return SearchCommand.ExecuteAsync(null);
        }

        /// <summary>One page of items; null means the search failed and the list is left as it was.</summary>
        protected virtual Task<BaseSearchResponse<TEntity>?> SearchCoreAsync(CancellationToken cancelToken)
            => Task.FromResult<BaseSearchResponse<TEntity>?>(null);

        /// <summary>A request of the given type carrying the search term, the page and the sort.</summary>
        protected TReq BuildBaseRequest<TReq>() where TReq : BaseSearchRequest, new() => new()
        {
            SearchTerm = SearchTerm,
            PageNumber = PageNumber,
            PageSize = PageSize,
            SortMember = SortMember,
            IsAscending = IsAscending,
        };

        /// <summary>Back to the first page, with the page size of the user's settings.</summary>
        protected void InitPaging()
        {
            PageNumber = 1;
            PageSize = Settings.PageSize > 0 ? Settings.PageSize : DefaultPageSize;
        }

        /// <summary>The sort of the user's settings.</summary>
        protected void InitSort()
        {
            SortMember = Settings.SortMember;
            IsAscending = Settings.IsAscending;
        }

        /// <summary>An empty list and no selection.</summary>
        protected void InitDirectoryItems()
        {
            CurrentItems = new ObservableCollection<TEntity>();
            TotalItemsCount = 0;
            SelectedItem = null;
            SelectedItems.Clear();
        }

        /// <summary>Runs when the selected item or the selected items change.</summary>
        public virtual void OnSelectionChanged() => RefreshCommandsState();

        partial void OnSelectedItemChanged(TEntity? value) => OnSelectionChanged();

        private void RegisterRecipients()
        {
            ((ObservableCollection<object>)SelectedItems).CollectionChanged += (_, _) => OnSelectionChanged();
            if (GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRecipient<>)))
                WeakReferenceMessenger.Default.RegisterAll(this);
        }
    }
}
