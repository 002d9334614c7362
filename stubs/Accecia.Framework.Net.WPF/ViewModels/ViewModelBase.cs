// Stand-in for the in-house Accecia framework: the root of every view model (Accecia.Framework.Net.UI.Core.ViewModels).
using Accecia.Framework.Net.Core.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using HandyControl.Controls;

namespace Accecia.Framework.Net.UI.Core.ViewModels
{
    /// <summary>
    /// Header (title, subtitle, icon), busy flag, status line and notifications. Notifications go
    /// to HandyControl's Growl under <see cref="MessageToken"/>; errors are also logged.
    /// </summary>
    public abstract partial class ViewModelBase : ObservableObject
    {
        private string? _title;
        private string? _subtitle;
        private string? _iconKey;

        protected ViewModelBase(IAppLogger log)
        {
            Log = log;
            MessageToken = GetType().Name;
        }

        public virtual string? Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public virtual string? Subtitle
        {
            get => _subtitle;
            set => SetProperty(ref _subtitle, value);
        }

        /// <summary>A Material Design icon name.</summary>
        public virtual string? IconKey
        {
            get => _iconKey;
            set => SetProperty(ref _iconKey, value);
        }

        /// <summary>Each change re-evaluates the commands, so they can be disabled while busy.</summary>
        [ObservableProperty]
        private bool isBusy;

        [ObservableProperty]
        private string? status;

        /// <summary>The Growl token the notifications of this view model are shown under; null shows them globally.</summary>
        public string? MessageToken { get; set; }

        public IAppLogger Log { get; }

        partial void OnIsBusyChanged(bool value) => RefreshCommandsState();

        /// <summary>Re-evaluates the CanExecute of the view model's commands; nothing to do at this level.</summary>
        protected virtual void RefreshCommandsState()
        {
        }

        public void Notify(string message) => Growl.Info(message, MessageToken);

        /// <summary>
        /// Shows an error under <paramref name="messageToken"/>, or this view model's token when none is given.
        /// With <paramref name="interrupt"/> the notifications already shown there are cleared first.
        /// The stand-in Growl has no tray balloon: <paramref name="showBalloon"/> changes nothing.
        /// </summary>
        public void NotifyError(string message, string? messageToken = null, bool interrupt = false, bool showBalloon = false)
        {
            string? token = messageToken ?? MessageToken;
            Log.Warn(message);
            if (interrupt)
                Growl.Clear(token ?? string.Empty);
            Growl.Error(message, token);
        }

        public void NotifyInfo(string message, string? messageToken = null) => Growl.Info(message, messageToken ?? MessageToken);

        /// <summary>The details, when given, go on a second line; the stand-in Growl decides how long it stays.</summary>
        public void NotifySuccess(string message, string? details = null, int waitTimeInSeconds = 0)
            => Growl.Success(string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + details, MessageToken);

        public void NotifyWarning(string message) => Growl.Warning(message, MessageToken);

        /// <summary>Removes the notifications shown under this view model's token.</summary>
        public void Notify_ResetNotifications() => Growl.Clear(MessageToken ?? string.Empty);
    }
}
