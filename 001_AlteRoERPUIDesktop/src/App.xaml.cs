using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Extensions;
using Accecia.Framework.Net.UI.WPF.Services;
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NLog;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Shared.Mapping;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using HandyControl.Tools;

namespace AlteRo.ERP.UI.Desktop
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    [SuppressMessage("Style", "IDE0010:Ajouter les cas manquants", Justification = "Mais non !")]
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until step 3 of the constructor, so anything that fails while the container
        /// is being built must pass its own logger to HandleFatalException.
        /// </summary>
        readonly IAppLogger _logger;

        public static string AppName { get; private set; }
        public static string AppVersion { get; private set; }
        public static string AppCopyright { get; private set; }
        public static string AppCompanyName { get; private set; }
        public static string AppDescription { get; private set; }

        /// <summary>
        /// Runs before the first use of App, so AppFrameworkConfig and the views always see these
        /// values already filled in.
        /// </summary>
        static App()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);

            // Falls back to the product name from the file version resource when the assembly name
            // is null.
            AppName = assembly.GetName().Name ?? fileVersion.ProductName;
            AppVersion = $"Version {assembly.GetName().Version}";

            AppCopyright = fileVersion.LegalCopyright;
            AppCompanyName = fileVersion.CompanyName;
            AppDescription = "Solution de gestion intégrée pour le pilotage des activités énergétiques.";
        }

        public IServiceProvider Services { get; }
        public IConfiguration Configuration { get; }
        public App()
        {
            // 1. Charger la configuration
            var environmentName = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") ?? "Production";
            // The base file is required, so a missing appsettings.json throws here. The
            // environment file is optional and, because it is added later, its keys override the
            // base file. For example, DOTNET_ENVIRONMENT=Development reads
            // appsettings.Development.json, and an unset variable reads
            // appsettings.Production.json.
            var builder = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{environmentName}.json", optional: true, reloadOnChange: true);

            // Must be built before ConfigureServices runs, because that getter reads the API and
            // PAPI base URLs from Configuration.
            Configuration = builder.Build();

            // 2. Configurer les services
            Services = ConfigureServices;

            // 3. Obtenir le logger global pour les exceptions
            _logger = Services.GetRequiredService<IAppLogger>();

            // 4. Abonnement aux exceptions non gérées
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            // These handlers are attached only after the container is built, so an exception
            // thrown earlier in the constructor is not routed through HandleFatalException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            ConfigHelper.Instance.SetWindowDefaultStyle(null);
            
            InitializeComponent();
        }

        /// <summary>
        /// Configuration de l'injection de dépendances
        /// </summary>
        private IServiceProvider ConfigureServices
        {
            // Every read of this property builds a new, separate container, and the constructor
            // reads it once.
            get
            {
                var services = new ServiceCollection();

                // --- LOGGING ---
                LogManager.Configuration = NLogConfigurationBuilder.CreateConfig("desktopapp", new List<LogRule>
                {
                    new LogRule("AlteRo.ERP.UI.*", NLog.LogLevel.Debug)
                });

                // Open generic registration: IAppLogger<T> resolves to AppLogger<T>, while the
                // non-generic IAppLogger is bound to AppLogger<App>.
                services.AddTransient(typeof(IAppLogger<>), typeof(AppLogger<>));
                services.AddTransient(typeof(IAppLogger), typeof(AppLogger<App>));

                var growlLogger = new Accecia.Framework.Net.UI.WPF.Services.GrowlNotificationService(
                    new Accecia.Framework.Net.Core.Logging.NLogAdapter("GrowlService"));
                // This one instance, created directly here, is shared by every consumer.
                services.AddSingleton(growlLogger);
                // --- HTTP CLIENT & AUTH ---
                string baseUrl = Configuration["ApiSettings:BaseUrl"] ?? throw new InvalidOperationException("L'URL de l'API est manquante dans appsettings.json");
                
                // Store pour l'authentification
                services.AddSingleton<Shared.Services.ERPAccountStore>();
                // Resolves the base type to the same singleton instance as ERPAccountStore, so
                // both names share one authentication state.
                services.AddSingleton(sp => sp.GetRequiredService<Shared.Services.ERPAccountStore>() as Accecia.Framework.Net.UI.Core.Services.AccountStoreBase<Shared.Model.BAuthenticatedUser>);

                // Configuration du CookieContainer
                var cookieContainer = new CookieContainer();
                // The same container is given to the HTTP handler below. Cookies received from the
                // API are therefore sent back on later requests of the named client, and other
                // services can reach them through DI.
                services.AddSingleton(cookieContainer);

                // Handler d'authentification (s'active si pas déjà logué)
                services.AddTransient<Accecia.Framework.Net.UI.Core.Services.AuthenticatingHandler<Shared.Model.BAuthenticatedUser>>();

                // Client HTTP avec Cookies et Auth
                _ = services.AddHttpClient("AcceciaAPI", (client) =>
                {
                    client.BaseAddress = new Uri(baseUrl);
                    // Clearing first leaves application/json as the only Accept value.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                })
                .AddHttpMessageHandler<Accecia.Framework.Net.UI.Core.Services.AuthenticatingHandler<Shared.Model.BAuthenticatedUser>>()
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    var handler = new HttpClientHandler
                    {
                        CookieContainer = cookieContainer,
                        UseCookies = true
                    };
                    return handler;
                });

                // PAPI
                _ = services.AddPAPIClient(cfg =>
                {
                    cfg.UserAgent = "AlteRo-ERP-Desktop";
                    // The configuration indexer returns null when this key is absent. Nothing is
                    // checked here.
                    cfg.BaseUrl = Configuration["PapiSettings:BaseUrl"];
                });

                // --- AUTOMAPPER ---
                services.AddAutoMapper(cfg =>
                {
                    cfg.AddProfile(typeof(ERPMappingProfile));
                });

                // --- SERVICES APP ---
                services.AddTransient<Accecia.Framework.Net.UI.Core.Services.Abstractions.ISecurityService<Shared.Model.BAuthenticatedUser>, Shared.Services.ERPSecurityService>();
                // Registered as a singleton, so ERPService lives for the whole life of the
                // application.
                services.AddSingleton<Shared.Services.IERPService, Shared.Services.ERPService>();

                // --- UI SERVICES ---
                if (AppName == null && Assembly.GetExecutingAssembly().GetName().Name == null) throw new InvalidOperationException("Assembly name is null.");
                
                services.AddSingleton<Accecia.Framework.Net.UI.WPF.Configuration.IFrameworkConfiguration, AppFrameworkConfig>();
                services.AddSingleton(typeof(Accecia.Framework.Net.UI.WPF.Configuration.ILocalConfigService<>), typeof(Accecia.Framework.Net.UI.WPF.Configuration.LocalConfigService<>));

                // One ErpUIService instance is exposed under four service types, so every UI
                // service lookup reaches the same object.
                services.AddSingleton<ErpUIService>();
                services.AddSingleton<HandyControlUIService>(sp => sp.GetRequiredService<ErpUIService>());
                services.AddSingleton<Accecia.Framework.Net.UI.Core.Services.Abstractions.IUIService>(sp => sp.GetRequiredService<ErpUIService>());
                services.AddSingleton<Accecia.Framework.Net.UI.WPF.Services.IDesktopUIService>(sp => sp.GetRequiredService<ErpUIService>());

                // --- VIEWMODELS & VIEWS ---
                services.AddAcceciaViewModels();

                // ConfirmViewModel pour ce projet
                services.AddTransient<Accecia.Framework.Net.UI.WPF.ViewModels.DesktopValidationViewModelBase<object>, ViewModels.ConfirmViewModel>();

                services.AddTransient<Accecia.Framework.Net.UI.Core.ViewModels.LoginViewModelBase<Shared.Model.BAuthenticatedUser>, ViewModels.LoginViewModel>();
                // A singleton, so OnStartup and any later lookup get the same window.
                services.AddSingleton<Views.MainWindow>();

                var provider = services.BuildServiceProvider();
                var mapper = provider.GetRequiredService<IMapper>();
                // Resolved from the new provider, because _logger is not yet set while this getter
                // runs.
                var appLogger = provider.GetRequiredService<IAppLogger<App>>();
                try
                {
                    // Throws if any mapping in ERPMappingProfile leaves destination members
                    // unmapped. This turns mapping mistakes into a startup failure instead of a
                    // runtime one.
                    mapper.ConfigurationProvider.AssertConfigurationIsValid();
                }
                catch (AutoMapperConfigurationException ex)
                {
                    // HandleFatalException ends the process, so the return below is reached only
                    // when validation passes.
                    HandleFatalException("ConfigureServices - Automapper", ex, appLogger);
                    // Cette méthode appelle Environment.Exit(1), donc l'exécution s'arrêtera ici
                }
                return provider;
            }
        }

        /// <summary>
        /// An async void override, so an exception escaping the awaited initialization is raised on
        /// the dispatcher and reaches App_DispatcherUnhandledException.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // WPF elements otherwise default to en-US formatting. Overriding the metadata before
            // any window is created makes bindings format dates and numbers with the user's
            // culture.
            var language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = language });

            base.OnStartup(e);

            // If the window's DataContext is not a MainViewModel, the window is never shown and no
            // initialization runs.
            var mainWindow = Services.GetRequiredService<Views.MainWindow>();

            // Récupérer le ViewModel du Shell
            if (mainWindow.DataContext is ViewModels.MainViewModel vm)
            {
                mainWindow.Show();
                
                // Lancer l'initialisation
                await vm.InitializeCommand.ExecuteAsync(null);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleFatalException("UI Thread", e.Exception);
            // Marking the exception as handled keeps WPF's default crash path from running,
            // although HandleFatalException has already called Environment.Exit.
            e.Handled = true; // On marque comme géré pour entrer dans notre logique de fermeture propre
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is null after the cast when the thrown object is not an Exception.
            // HandleFatalException accepts that null.
            HandleFatalException("AppDomain", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Raised when a faulted task whose exception was never read is finalized, which can happen
        /// long after the failure itself.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleFatalException("Task Scheduler", e.Exception);
            e.SetObserved();
        }

        /// <summary>
        /// The explicit logger takes priority over _logger, because _logger is still null while
        /// ConfigureServices runs. The message box blocks until the user closes it, and only then
        /// does the process exit.
        /// </summary>
        private void HandleFatalException(string source, Exception? ex, Accecia.Framework.Net.Core.Logging.IAppLogger? internalLogger = null)
        {
            // Utilisation du logger passé ou du logger d'instance
            string errorMessage = $"Crash critique détecté dans {source}";

            if (internalLogger != null)
                internalLogger.Fatal(ex, errorMessage);
            else
                _logger?.Fatal(ex, errorMessage);
            
            // Afficher un message simple à l'utilisateur avant de quitter
            _ = MessageBox.Show(
                $"Une erreur critique est survenue ({source}).\n\n" +
                $"L'application doit fermer. Un rapport d'erreur a été généré.",
                "Erreur Fatale",
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            // Terminates immediately with exit code 1, without the normal WPF shutdown sequence.
            Environment.Exit(1);
        }

        /// <summary>
        /// The cast holds because Application.Current is this App instance for the lifetime of the
        /// process.
        /// </summary>
        public static App CurrentApp => (App)Application.Current;
    }
}
