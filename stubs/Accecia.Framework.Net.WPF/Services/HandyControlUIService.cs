// Stand-in for the in-house Accecia framework: screens, windows and dialogs of the desktop program (Accecia.Framework.Net.UI.WPF.Services).
using System.IO;
using System.Windows;
using System.Windows.Data;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Helpers;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using Window = System.Windows.Window;

namespace Accecia.Framework.Net.UI.WPF.Services
{
    /// <summary>
    /// Shows the program's screens: <see cref="CurrentViewModel"/> is the content of the main
    /// window (a data template picks its view), other view models get a window or a modal dialog.
    /// Each shown <see cref="DesktopViewModelBase"/> has its InitializeCommand run, and a window's
    /// view model gets the CloseAction that closes it.
    /// </summary>
    public partial class HandyControlUIService(IServiceProvider serviceProvider) : ObservableObject, IDesktopUIService
    {
        [ObservableProperty]
        private object? currentViewModel;

        /// <summary>Makes a view model from the container the main window's content, then initializes it.</summary>
        public void NavigateTo<TVm>() where TVm : class
        {
            var vm = serviceProvider.GetRequiredService<TVm>();
            CurrentViewModel = vm;
            Initialize(vm);
        }

        /// <summary>
        /// Opens <typeparamref name="TView"/> with <paramref name="dialogContent"/> as its data
        /// context, modal when <paramref name="inDialog"/> is set. With <paramref name="initSize"/>
        /// a window whose XAML sets no size gets 80 % of its owner's. After a successful save
        /// (the form's Result set) <paramref name="onSuccess"/> then <paramref name="onOk"/> run
        /// once the window has closed; <paramref name="openingCallback"/> runs as the window
        /// opens, and the other callbacks on every close, in the order of the parameters.
        /// </summary>
        public void OpenWindow<TView>(object dialogContent, Window? owner = null, bool inDialog = false, bool initSize = true,
            Action? onClosed = null, Action? onSuccess = null, Action? onClose = null, Action? onOk = null,
            Action? onCompleted = null, Action? realizeOnClosed = null, Action? openingCallback = null)
            where TView : Window, new()
            => Open<TView, object>(dialogContent, owner, inDialog, initSize, [onSuccess, onOk], [onClosed, onClose, onCompleted, realizeOnClosed], openingCallback);

        /// <summary>
        /// As <see cref="OpenWindow{TView}"/>; a view model that is an
        /// <see cref="IDialogResultable{T}"/> of <typeparamref name="TResult"/> also counts as
        /// successful when its Result is set.
        /// </summary>
        public void OpenWindow<TView, TResult>(object dialogContent, Window? owner = null, bool inDialog = false,
            Action? onClosed = null, Action? onSuccess = null, Action? onClose = null, Action? onOk = null,
            Action? onCompleted = null, Action? realizeOnClosed = null, Action? openingCallback = null, bool initSize = true)
            where TView : Window, new()
            => Open<TView, TResult>(dialogContent, owner, inDialog, initSize, [onSuccess, onOk], [onClosed, onClose, onCompleted, realizeOnClosed], openingCallback);

        /// <summary>
        /// Shows <typeparamref name="TView"/> (a UserControl, hosted in a window of its own, or a
        /// window) modally with <paramref name="viewModel"/> as data context; the view model closes
        /// it through <see cref="IDialogResultable{T}.CloseAction"/> and hands back its Result,
        /// which is returned (default when the view model is no IDialogResultable).
        /// </summary>
        public Task<TResult?> ShowDialogAsync<TView, TResult>(object viewModel) where TView : FrameworkElement, new()
        {
            var owner = ActiveWindow();
            var view = new TView();
            var window = view as Window ?? new HandyControl.Controls.Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                ShowInTaskbar = false,
            };
            Prepare(window, viewModel, owner);
            window.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            var dialog = viewModel as IDialogResultable<TResult>;
            if (dialog != null)
                dialog.CloseAction = CloseOnce(window);
            window.Loaded += (_, _) => (viewModel as ITimedDialog)?.StartTimer();
            window.ShowDialog();
            return Task.FromResult(dialog != null ? dialog.Result : default);
        }

        /// <summary>
        /// Asks a question in <typeparamref name="TView"/> with the container's
        /// <see cref="DesktopValidationViewModelBase{TResult}"/> of object, set up by
        /// <paramref name="configure"/>; true when the user validated.
        /// </summary>
        public async Task<bool> ConfirmAsync<TView>(string message, Action<DesktopValidationViewModelBase<object>>? configure = null)
            where TView : FrameworkElement, new()
        {
            var vm = serviceProvider.GetRequiredService<DesktopValidationViewModelBase<object>>();
            vm.Message = message;
            configure?.Invoke(vm);
            await ShowDialogAsync<TView, object>(vm);
            return vm.IsValidated;
        }

        /// <summary>A message box over the active window; true for OK or Yes.</summary>
        public Task<bool> ShowMessageAsync(string title, string message, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            var owner = ActiveWindow();
            var answer = owner != null
                ? MessageBox.Show(owner, message, title, buttons)
                : MessageBox.Show(message, title, buttons);
            return Task.FromResult(answer is MessageBoxResult.OK or MessageBoxResult.Yes);
        }

        /// <summary>Opens the PDF in the viewer the system associates with PDF files.</summary>
        public void ShowPdfViewer(string filePath)
        {
            if (!ProcessHelper.TryOpenFileViaProcess(filePath))
                Growl.Error($"Impossible d'ouvrir {Path.GetFileName(filePath)}.");
        }

        private void Open<TView, TResult>(object viewModel, Window? owner, bool modal, bool initSize, Action?[] onSuccess, Action?[] onClosed, Action? onOpening)
            where TView : Window, new()
        {
            owner ??= ActiveWindow();
            var window = new TView();
            Prepare(window, viewModel, owner);
            if (initSize && owner != null && window.ReadLocalValue(FrameworkElement.WidthProperty) == DependencyProperty.UnsetValue
                && window.ReadLocalValue(FrameworkElement.HeightProperty) == DependencyProperty.UnsetValue
                && window.SizeToContent == SizeToContent.Manual)
            {
                window.Width = owner.ActualWidth * 0.8;
                window.Height = owner.ActualHeight * 0.8;
            }
            window.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            var close = CloseOnce(window);
            if (viewModel is IWindowViewModel form)
                form.CloseAction = close;
            if (viewModel is IDialogResultable<TResult> dialog)
                dialog.CloseAction = close;

            window.Closed += (_, _) =>
            {
                bool succeeded = (viewModel as IWindowViewModel)?.Result != null
                    || (viewModel is IDialogResultable<TResult> d && d.Result != null);
                if (succeeded)
                    foreach (var callback in onSuccess)
                        callback?.Invoke();
                foreach (var callback in onClosed)
                    callback?.Invoke();
            };

            onOpening?.Invoke();
            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }

        /// <summary>Data context, owner, a title bound to the view model's Title unless the XAML sets one, and initialization once loaded.</summary>
        private static void Prepare(Window window, object viewModel, Window? owner)
        {
            window.DataContext = viewModel;
            if (owner != null)
                window.Owner = owner;
            if (viewModel is ViewModelBase && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                window.SetBinding(Window.TitleProperty, new Binding(nameof(ViewModelBase.Title)));
            window.Loaded += (_, _) => Initialize(viewModel);
        }

        private static void Initialize(object viewModel)
        {
            if (viewModel is DesktopViewModelBase screen)
                screen.InitializeCommand.Execute(null);
        }

        /// <summary>Closes the window once; later calls (and calls after the user closed it) do nothing.</summary>
        private static Action CloseOnce(Window window)
        {
            bool closed = false;
            window.Closed += (_, _) => closed = true;
            return () =>
            {
                if (closed)
                    return;
                closed = true;
                window.Close();
            };
        }

        private static Window? ActiveWindow()
        {
            if (Application.Current is not { } app)
                return null;
            return app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible)
                ?? (app.MainWindow is { IsVisible: true } main ? main : null);
        }
    }
}
