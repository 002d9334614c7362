/*
 * List-view settings type for the ERP desktop, adding nothing to ListViewConfigBase.
 */
using Accecia.Framework.Net.UI.WPF.Configuration;

namespace AlteRo.ERP.UI.Desktop.Configuration
{
    public class ERPViewSettings : ListViewConfigBase
    {
    }
}
