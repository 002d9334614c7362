// Stand-in for the in-house Accecia framework: notifications shown through HandyControl's Growl (Accecia.Framework.Net.UI.WPF.Services).
using Accecia.Framework.Net.Core.Logging;
using HandyControl.Controls;

namespace Accecia.Framework.Net.UI.WPF.Services
{
    /// <summary>Shows notifications through Growl and writes each one to its logger.</summary>
    public class GrowlNotificationService(IAppLogger logger)
    {
        public void Success(string message, string? token = null)
        {
            logger.Info(message);
            Growl.Success(message, token);
        }

        public void Info(string message, string? token = null)
        {
            logger.Info(message);
            Growl.Info(message, token);
        }

        public void Warning(string message, string? token = null)
        {
            logger.Warn(message);
            Growl.Warning(message, token);
        }

        public void Error(string message, string? token = null)
        {
            logger.Error(null, message);
            Growl.Error(message, token);
        }
    }
}
