/*
 * Desktop settings type that inherits ERPViewSettings unchanged.
 */
using AlteRo.ERP.UI.Desktop.Configuration;


namespace AlteRo.ERP.UI.Desktop.ViewModels.Base
{
    public class DesktopViewSettings : ERPViewSettings
    {
    }
}
