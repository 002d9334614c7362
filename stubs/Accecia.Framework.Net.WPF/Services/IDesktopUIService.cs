// Stand-in for the in-house Accecia framework: the desktop UI service contract (Accecia.Framework.Net.UI.WPF.Services).
using Accecia.Framework.Net.UI.Core.Services.Abstractions;

namespace Accecia.Framework.Net.UI.WPF.Services
{
    /// <summary>The UI service of the desktop program; view models reach its members through the implementation.</summary>
    public interface IDesktopUIService : IUIService
    {
    }
}
