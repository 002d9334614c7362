// Stand-in for HandyControl (not served by any registry reachable here): a password box control built in code.
using System.Windows.Controls;
using System.Windows.Input;

namespace HandyControl.Controls;

/// <summary>A control hosting a WPF <see cref="System.Windows.Controls.PasswordBox"/>, with its password exposed.</summary>
public class PasswordBox : UserControl
{
    private readonly System.Windows.Controls.PasswordBox _box = new();

    public PasswordBox()
    {
        Content = _box;
        Focusable = true;
        IsTabStop = false;
    }

    /// <summary>The text typed in the inner box.</summary>
    public string Password
    {
        get => _box.Password;
        set => _box.Password = value;
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // Focus given to the host (Focus(), a label's target) goes on to the box that takes the typing.
        if (ReferenceEquals(e.NewFocus, this))
            _box.Focus();
    }
}
