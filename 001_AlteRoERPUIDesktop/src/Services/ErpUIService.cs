/*
 * UI service built on HandyControlUIService whose only addition lets callers set CurrentViewModel
 * to null.
 */
using Accecia.Framework.Net.UI.WPF.Services;
using System;


namespace AlteRo.ERP.UI.Desktop.Services
{
    public class ErpUIService(IServiceProvider serviceProvider) : HandyControlUIService(serviceProvider)
    {
        public void ClearCurrentViewModel()
        {
            CurrentViewModel = null!;
        }
    }
}
