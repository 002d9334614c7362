/*
 * A generic validation dialog view model that only passes the logger to its framework base and
 * limits TResult to reference types.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    public class ERPValidationDialogViewModel<TResult>
    : DesktopValidationViewModelBase<TResult>
    where TResult : class
    {
        public ERPValidationDialogViewModel(IAppLogger logger)
            : base(logger)
        {
        }
    }
}
