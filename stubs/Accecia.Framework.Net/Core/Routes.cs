// Stand-in for the in-house Accecia framework: route helpers (Accecia.Framework.Net.Core).
namespace Accecia.Framework.Net.Core
{
    /// <summary>Base of the route constant classes; joins a controller and an action into one relative route.</summary>
    public class Routes
    {
        public static string Combine(string controller, string action) => $"{controller}/{action}";
    }
}

namespace Accecia.Framework.Net.Core.Routing
{
    /// <summary>Routes of the framework's own user controller.</summary>
    public static class CoreRoutes
    {
        public const string Controller_User = "usercontroller";
        public const string SearchUsers = "userssearch";
    }
}

namespace Accecia.Framework.Net.Core.Attributes
{
    /// <summary>Marks a property whose value is stored encrypted.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EncryptedAttribute : Attribute
    {
    }
}
