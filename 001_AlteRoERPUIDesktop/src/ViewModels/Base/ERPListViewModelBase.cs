/*
 * Base class for list screens backed by the ERP service. Only the four-argument constructor stores
 * the service and runs the paging, sort and directory setup; the parameterless one leaves _service
 * at its default. HandleApiResult turns a failed API result into status text and a notification
 * keyed on the HTTP status code. Subclasses must supply Title, Subtitle and IconKey.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using AlteRo.ERP.UI.Desktop.Configuration;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Shared.Messages;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels.Base
{
    /// <summary>
    /// Shared base for list screens: paging, sorting and directory items are set up once the
    /// service is known. A company switch searches again.
    /// </summary>
    public abstract class ERPListViewModelBase<TEntity,TSettings>
        : DesktopListViewModelBase<TEntity, TSettings>, IRecipient<CompanyChangedMessage>
        where TEntity : class, new()
        where TSettings : ERPViewSettings, new()
    {
        public abstract override string Title { get; }
        public abstract override string Subtitle { get; }
        public abstract override string IconKey { get; }

        /// <summary>
        /// The default! initializer only silences nullability warnings; the field stays null when
        /// the parameterless constructor is used.
        /// </summary>
        protected readonly IERPService _service = default!;

        private ErpUIService _erpUi = default!;

        /// <summary>
        /// The cast is done once and cached; it is a direct cast, so it throws InvalidCastException
        /// if base.UI is not an ErpUIService.
        /// </summary>
        public new ErpUIService UI => _erpUi ??= (ErpUIService)base.UI;

        protected ERPListViewModelBase() { }

        protected ERPListViewModelBase(IAppLogger logger, IDesktopUIService uiService, ILocalConfigService<TSettings> settingsService, IERPService service)
        : base(logger, uiService, settingsService)
        {
            // The service is assigned before the Init calls run.
            _service = service;

            /* ---------- Pagination -----------------------------------*/
            InitPaging();

            /* ---------- Tri -------------------------------------------*/
            InitSort();

            /* ---------- Items directory ------------------------------*/
            InitDirectoryItems();
        }

        /// <summary>
        /// Unlike the form version, success leaves Status untouched, and failures map 401, 403 and
        /// 400 to fixed messages while other codes show Status.
        /// </summary>
        protected virtual bool HandleApiResult<T>(ApiResult<T> result)
        {
            if (result.IsSuccess)
            {
                return true;
            }
            else
            {
                Status = result.ErrorMessage ?? "Une erreur inconnue est survenue.";

                switch (result.StatusCode)
                {
                    case 401:
                        NotifyError("Session expirée !");
                        break;
                    case 403:
                        NotifyError("Accès refusé !");
                        break;
                    case 400:
                        NotifyError("Données non valides !", messageToken: MessageToken);
                        break;
                    default:
                        Notify(Status);
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// The base refresh is not called, so on list screens only SearchCommand is re-evaluated
        /// here.
        /// </summary>
        protected override void RefreshCommandsState()
        {
            SearchCommand.NotifyCanExecuteChanged();
        }

        public void Receive(CompanyChangedMessage message)
        {
            // Paging is re-initialized before the search so the search for the newly selected
            // company starts with fresh paging state.
            InitPaging();
            SearchCommand.Execute(null);
        }
    }
}
