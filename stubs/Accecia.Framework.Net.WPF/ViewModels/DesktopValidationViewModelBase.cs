// Stand-in for the in-house Accecia framework: the base of the confirmation dialogs (Accecia.Framework.Net.UI.WPF.ViewModels).
using System.Windows.Threading;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;

namespace Accecia.Framework.Net.UI.WPF.ViewModels
{
    /// <summary>
    /// A question with a validation and a cancellation button. <see cref="IsValidated"/> tells
    /// which one closed it. With <see cref="MessageTimerInSeconds"/> above zero the dialog counts
    /// down (<see cref="RemainingSeconds"/>) and closes itself as cancelled at zero.
    /// </summary>
    public abstract partial class DesktopValidationViewModelBase<TResult> : ViewModelBase, IDialogResultable<TResult?>, ITimedDialog
        where TResult : class
    {
        private DispatcherTimer? _timer;

        protected DesktopValidationViewModelBase(IAppLogger logger)
            : base(logger)
        {
        }

        [ObservableProperty]
        private string? message;

        /// <summary>True shows the cancellation button too; false makes the dialog a plain message.</summary>
        [ObservableProperty]
        private bool isYesNoQuestion;

        [ObservableProperty]
        private string? labelForValidation = "OK";

        [ObservableProperty]
        private string? labelForCancellation = "Annuler";

        [ObservableProperty]
        private string? iconValidationKey = "Check";

        [ObservableProperty]
        private string? iconCancellationKey = "Close";

        [ObservableProperty]
        private int messageTimerInSeconds;

        [ObservableProperty]
        private int remainingSeconds;

        public bool IsValidated { get; private set; }

        public TResult? Result { get; set; }

        public Action CloseAction { get; set; } = () => { };

        /// <summary>The text to show for a key; the stand-in has no translations, so the key itself.</summary>
        public string Tok(string key) => key;

        [RelayCommand]
        private void Validate() => Close(true);

        [RelayCommand]
        private void Cancel() => Close(false);

        /// <summary>Starts the countdown when a timer is set; called by the UI service as the dialog opens.</summary>
        void ITimedDialog.StartTimer()
        {
            if (MessageTimerInSeconds <= 0)
                return;
            RemainingSeconds = MessageTimerInSeconds;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (_, _) =>
            {
                if (--RemainingSeconds <= 0)
                    Close(false);
            };
            _timer.Start();
        }

        private void Close(bool validated)
        {
            _timer?.Stop();
            _timer = null;
            IsValidated = validated;
            CloseAction();
        }
    }

    /// <summary>A dialog that starts a countdown when it opens.</summary>
    internal interface ITimedDialog
    {
        void StartTimer();
    }
}
