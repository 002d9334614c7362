// Stand-in for HandyControl (not served by any registry reachable here): transient notifications.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using HandyControl.Data;

namespace HandyControl.Controls;

/// <summary>
/// Shows short messages stacked at the top right of the active window. Each message goes away
/// after a few seconds or when clicked. The token names the view that raised the message; a
/// message already on screen for the same token is not shown twice.
/// </summary>
public static class Growl
{
    private const double MessageWidth = 320;
    private static readonly ConditionalWeakTable<System.Windows.Window, Popup> Hosts = new();

    public static void Success(string message, string? token = null) => Show(message, InfoType.Success, token);

    public static void Info(string message, string? token = null) => Show(message, InfoType.Info, token);

    public static void Warning(string message, string? token = null) => Show(message, InfoType.Warning, token);

    public static void Error(string message, string? token = null) => Show(message, InfoType.Error, token);

    /// <summary>Removes the messages shown under the token; an empty token stands for the messages shown without one.</summary>
    public static void Clear(string token = "")
    {
        if (Application.Current is not { } app)
            return;
        if (!app.Dispatcher.CheckAccess())
        {
            app.Dispatcher.BeginInvoke(() => Clear(token));
            return;
        }
        foreach (var window in app.Windows.OfType<System.Windows.Window>())
        {
            if (!Hosts.TryGetValue(window, out var popup))
                continue;
            var panel = (StackPanel)popup.Child;
            foreach (var item in panel.Children.OfType<Border>().Where(b => b.Tag is ValueTuple<string, string> key && (key.Item1 ?? string.Empty) == (token ?? string.Empty)).ToList())
                panel.Children.Remove(item);
            if (panel.Children.Count == 0)
                popup.IsOpen = false;
        }
    }

    private static void Show(string message, InfoType type, string? token)
    {
        if (Application.Current is not { } app)
        {
            Trace.WriteLine($"[{type}] {message}");
            return;
        }
        if (app.Dispatcher.CheckAccess())
            ShowOnWindow(app, message, type, token);
        else
            app.Dispatcher.BeginInvoke(() => ShowOnWindow(app, message, type, token));
    }

    private static void ShowOnWindow(Application app, string message, InfoType type, string? token)
    {
        var window = app.Windows.OfType<System.Windows.Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
        if (window is null || !window.IsVisible)
        {
            Trace.WriteLine($"[{type}] {message}");
            return;
        }

        var popup = HostFor(window);
        var panel = (StackPanel)popup.Child;
        var key = (token, message);
        // A message whose token and text are both already on screen is not shown again. Here the
        // token only tags a message and picks what Clear removes. In HandyControl, a token names a
        // panel registered with Growl.Register, and the message is shown in that panel.
        if (panel.Children.OfType<Border>().Any(b => Equals(b.Tag, key)))
            return;

        var item = new Border
        {
            Tag = key,
            Background = BrushFor(type),
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(12, 8, 12, 8),
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap },
        };
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(type == InfoType.Error ? 6 : 4) };
        void Close()
        {
            timer.Stop();
            panel.Children.Remove(item);
            if (panel.Children.Count == 0)
                popup.IsOpen = false;
        }
        timer.Tick += (_, _) => Close();
        item.MouseLeftButtonUp += (_, _) => Close();

        panel.Children.Add(item);
        popup.HorizontalOffset = Math.Max(0, window.ActualWidth - MessageWidth - 24);
        popup.IsOpen = true;
        timer.Start();
    }

    private static Popup HostFor(System.Windows.Window window)
    {
        if (Hosts.TryGetValue(window, out var popup))
            return popup;
        popup = new Popup
        {
            Child = new StackPanel { Width = MessageWidth },
            PlacementTarget = window,
            Placement = PlacementMode.Relative,
            VerticalOffset = 40,
            AllowsTransparency = true,
            StaysOpen = true,
        };
        window.Closed += (_, _) => popup.IsOpen = false;
        Hosts.Add(window, popup);
        return popup;
    }

    private static Brush BrushFor(InfoType type) => type switch
    {
        InfoType.Success => new SolidColorBrush(Color.FromRgb(0x2E, 0x7D, 0x32)),
        InfoType.Warning => new SolidColorBrush(Color.FromRgb(0xEF, 0x6C, 0x00)),
        InfoType.Error => new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28)),
        _ => new SolidColorBrush(Color.FromRgb(0x15, 0x65, 0xC0)),
    };
}
