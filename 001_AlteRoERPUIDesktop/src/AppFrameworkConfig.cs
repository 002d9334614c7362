/*
 * Supplies the framework's application name from App.AppName, or "Desktop" when that is null.
 */
using Accecia.Framework.Net.UI.WPF.Configuration;

namespace AlteRo.ERP.UI.Desktop
{
    public class AppFrameworkConfig : IFrameworkConfiguration
    {
        public string ApplicationName => App.AppName ?? "Desktop";
    }
}
