// Stand-in for HandyControl (not served by any registry reachable here): application-wide settings.
using System.Windows;

namespace HandyControl.Tools;

/// <summary>Application-wide settings for HandyControl windows.</summary>
public sealed class ConfigHelper
{
    private object? _windowStyleKey;

    private ConfigHelper()
    {
    }

    public static ConfigHelper Instance { get; } = new();

    /// <summary>
    /// Chooses the resource key of the style that windows created from now on take when they set
    /// none themselves; null keeps the plain WPF window style. Returns false when a key is given
    /// but no style is found under it in the application resources (it is kept, in case the
    /// resource is added later).
    /// </summary>
    public bool SetWindowDefaultStyle(object? resourceKey)
    {
        _windowStyleKey = resourceKey;
        return resourceKey is null || Application.Current?.TryFindResource(resourceKey) is Style;
    }

    internal void ApplyWindowDefaultStyle(Controls.Window window)
    {
        if (_windowStyleKey is not null && window.ReadLocalValue(FrameworkElement.StyleProperty) == DependencyProperty.UnsetValue)
            window.SetResourceReference(FrameworkElement.StyleProperty, _windowStyleKey);
    }
}
