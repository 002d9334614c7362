// Stand-in for the in-house Accecia framework: the base of the desktop screens (Accecia.Framework.Net.UI.WPF.ViewModels).
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;

namespace Accecia.Framework.Net.UI.WPF.ViewModels
{
    /// <summary>
    /// A screen shown by the desktop UI service. The service runs <see cref="InitializeCommand"/>
    /// when it shows the screen (navigation, window or dialog).
    /// </summary>
    public abstract partial class DesktopViewModelBase : ViewModelBase
    {
        private readonly IDesktopUIService _ui;

        protected DesktopViewModelBase(IAppLogger logger, IDesktopUIService uiService)
            : base(logger)
        {
            _ui = uiService;
        }

        protected virtual IDesktopUIService UI => _ui;

        /// <summary>First load of the screen; overrides call the base first.</summary>
        [RelayCommand]
        protected virtual Task InitializeAsync() => Task.CompletedTask;
    }
}
