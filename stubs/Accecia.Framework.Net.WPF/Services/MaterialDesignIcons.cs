// Stand-in for the in-house Accecia framework: Material Design icon names (Accecia.Framework.Net.UI.WPF.Services).
namespace Accecia.Framework.Net.UI.WPF.Services
{
    /// <summary>Material Design icon names, for <c>nameof</c>; only the names the program uses.</summary>
    public static class MaterialDesignIcons
    {
        public const string WalletOutline = nameof(WalletOutline);
    }
}
