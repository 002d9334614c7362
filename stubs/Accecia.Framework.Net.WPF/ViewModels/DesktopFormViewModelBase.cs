// Stand-in for the in-house Accecia framework: the base of the edit forms (Accecia.Framework.Net.UI.WPF.ViewModels).
using System.ComponentModel;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Accecia.Framework.Net.UI.WPF.ViewModels
{
    /// <summary>
    /// Edits one record: loads it (<see cref="LoadEntityCommand"/>), saves it
    /// (<see cref="SaveCommand"/>) and closes its window after a save unless
    /// <see cref="StayOnSuccess"/> is set. The save's outcome is kept in <see cref="Result"/>,
    /// which is what the UI service reads as success when the window closes.
    /// </summary>
    public abstract partial class DesktopFormViewModelBase<T> : DesktopViewModelBase, IWindowViewModel
        where T : BObjectWithId, new()
    {
        private T _itemToEdit = new();

        protected DesktopFormViewModelBase(IAppLogger logger, IDesktopUIService uiService)
            : base(logger, uiService)
        {
            _itemToEdit.PropertyChanged += ItemToEdit_PropertyChanged;
        }

        /// <summary>
        /// The record edited. Replacing it moves the change hook to the new record, and the header
        /// (which usually depends on it) is raised again.
        /// </summary>
        public T ItemToEdit
        {
            get => _itemToEdit;
            set
            {
                var old = _itemToEdit;
                if (!SetProperty(ref _itemToEdit, value))
                    return;
                if (old != null)
                    old.PropertyChanged -= ItemToEdit_PropertyChanged;
                if (value != null)
                    value.PropertyChanged += ItemToEdit_PropertyChanged;
                RaiseHeaderChanged();
                OnItemToEditChanged();
                RefreshCommandsState();
            }
        }

        /// <summary>True once the record has been saved on the server.</summary>
        public bool HasId => ItemToEdit?.Id > 0;

        /// <summary>When set, a successful save leaves the window open.</summary>
        [ObservableProperty]
        private bool stayOnSuccess;

        /// <summary>What the last successful save returned (usually the record's id); null until then.</summary>
        public object? Result { get; set; }

        /// <summary>Closes the window showing this form; set by the UI service that opened it.</summary>
        public Action CloseAction { get; set; } = () => { };

        [RelayCommand]
        public async Task LoadEntityAsync()
        {
            IsBusy = true;
            try
            {
                var item = await LoadItemAsync();
                if (item != null)
                {
                    ItemToEdit = item;
                    await OnDataLoadedAsync(item);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name} : chargement impossible");
                NotifyError("Impossible de charger les données.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand(CanExecute = nameof(CanSave))]
        private async Task SaveAsync()
        {
            IsBusy = true;
            try
            {
                var result = await SaveCoreAsync();
                if (result == null)
                    return;
                Result = result;
                RaiseHeaderChanged();
                NotifySuccess("Enregistrement effectué !");
                if (!StayOnSuccess)
                    CloseAction();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name} : enregistrement impossible");
                NotifyError("L'enregistrement a échoué.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>The record to edit; by default <see cref="LoadEntityCoreAsync"/>.</summary>
        protected virtual Task<T?> LoadItemAsync() => LoadEntityCoreAsync();

        /// <summary>Reads the record from the server; by default the record already held.</summary>
        protected virtual Task<T?> LoadEntityCoreAsync() => Task.FromResult<T?>(ItemToEdit);

        /// <summary>Runs after a loaded record has become <see cref="ItemToEdit"/>.</summary>
        protected virtual Task OnDataLoadedAsync(T data) => Task.CompletedTask;

        /// <summary>Sends the record; a null return means the save did not happen.</summary>
        protected virtual Task<object?> SaveCoreAsync() => Task.FromResult<object?>(null);

        protected virtual bool CanSave() => !IsBusy && ItemToEdit != null;

        protected virtual Task OnSelectContractantCommandAsync() => Task.CompletedTask;

        protected virtual Task OnSelectFactureCommandAsync() => Task.CompletedTask;

        /// <summary>Runs after <see cref="ItemToEdit"/> has been replaced.</summary>
        protected virtual void OnItemToEditChanged()
        {
        }

        /// <summary>Runs when a property of <see cref="ItemToEdit"/> changes; overrides call the base.</summary>
        protected virtual void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BObjectWithId.Id))
                RaiseHeaderChanged();
            RefreshCommandsState();
        }

        protected override void RefreshCommandsState()
        {
            base.RefreshCommandsState();
            SaveCommand.NotifyCanExecuteChanged();
        }

        private void ItemToEdit_PropertyChanged(object? sender, PropertyChangedEventArgs e) => OnItemToEditPropertyChanged(e);

        private void RaiseHeaderChanged()
        {
            OnPropertyChanged(nameof(HasId));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Subtitle));
        }
    }

    /// <summary>What the UI service needs from a view model it shows in a window.</summary>
    internal interface IWindowViewModel
    {
        Action CloseAction { get; set; }

        object? Result { get; }
    }
}
