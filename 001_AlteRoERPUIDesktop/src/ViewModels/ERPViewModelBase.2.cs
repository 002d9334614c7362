using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// Classe de base optimisée pour les modules métier Desktop.
    /// </summary>
    public abstract class ERPViewModelBase<TSettings> : ERPViewModelBase
    where TSettings : AppConfigBase, new()
    {
        /// <summary>
        /// Configuration poste locale injectée par le framework.
        /// </summary>
        protected readonly ILocalConfigService<TSettings> _settingsService;

        /// <summary>
        /// Configuration actuelle (snapshot local).
        /// </summary>
        protected TSettings CurrentSettings { get; set; } = new TSettings();

        /// <summary>
        /// The settings service is stored before InitializeDefaultState runs, so overrides can use
        /// it.
        /// </summary>
        protected ERPViewModelBase(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            ILocalConfigService<TSettings> settingsService) : base(appLogger, uiService)
        {
            _settingsService = settingsService;
            // A virtual call from the constructor: derived-class constructor bodies and field
            // initializers declared in the derived class have not run yet when the override
            // executes.
            InitializeDefaultState();
        }

        /// <summary>
        /// Permet au module d'initialiser ses propriétés spécifiques sans surcharger le constructeur complexe.
        /// </summary>
        protected virtual void InitializeDefaultState() { }
    }
}
