// Stand-in for HandyControl (not served by any registry reachable here): a password box control built in code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HandyControl.Controls;

/// <summary>
/// A control hosting a WPF <see cref="System.Windows.Controls.PasswordBox"/>, with its password exposed.
/// With <see cref="IsSafeEnabled"/> false the password can also be bound through <see cref="UnsafePassword"/>.
/// </summary>
public class PasswordBox : UserControl
{
    public static readonly DependencyProperty IsSafeEnabledProperty = DependencyProperty.Register(
        nameof(IsSafeEnabled), typeof(bool), typeof(PasswordBox), new PropertyMetadata(true, OnIsSafeEnabledChanged));

    public static readonly DependencyProperty UnsafePasswordProperty = DependencyProperty.Register(
        nameof(UnsafePassword), typeof(string), typeof(PasswordBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUnsafePasswordChanged));

    private readonly System.Windows.Controls.PasswordBox _box = new();

    public PasswordBox()
    {
        Content = _box;
        Focusable = true;
        IsTabStop = false;
        _box.PasswordChanged += (_, _) =>
        {
            if (!IsSafeEnabled && UnsafePassword != _box.Password)
                SetCurrentValue(UnsafePasswordProperty, _box.Password);
        };
    }

    /// <summary>The text typed in the inner box.</summary>
    public string Password
    {
        get => _box.Password;
        set => _box.Password = value;
    }

    /// <summary>True (the default) keeps the password out of <see cref="UnsafePassword"/>.</summary>
    public bool IsSafeEnabled
    {
        get => (bool)GetValue(IsSafeEnabledProperty);
        set => SetValue(IsSafeEnabledProperty, value);
    }

    /// <summary>The password as a bindable string; kept in step with the box only while <see cref="IsSafeEnabled"/> is false.</summary>
    public string UnsafePassword
    {
        get => (string)GetValue(UnsafePasswordProperty);
        set => SetValue(UnsafePasswordProperty, value);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // Focus given to the host (Focus(), a label's target) goes on to the box that takes the typing.
        if (ReferenceEquals(e.NewFocus, this))
            _box.Focus();
    }

    private static void OnIsSafeEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (PasswordBox)d;
        if (!(bool)e.NewValue)
            box.SetCurrentValue(UnsafePasswordProperty, box._box.Password);
    }

    private static void OnUnsafePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (PasswordBox)d;
        if (!box.IsSafeEnabled && box._box.Password != (string?)e.NewValue)
            box._box.Password = (string?)e.NewValue ?? string.Empty;
    }
}
