// Stand-in for HandyControl (not served by any registry reachable here): the HandyControl window base class.
using HandyControl.Tools;

namespace HandyControl.Controls;

/// <summary>
/// A WPF window that picks up the default style chosen through
/// <see cref="ConfigHelper.SetWindowDefaultStyle"/> unless it sets its own style.
/// </summary>
public class Window : System.Windows.Window
{
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        ConfigHelper.Instance.ApplyWindowDefaultStyle(this);
    }
}
