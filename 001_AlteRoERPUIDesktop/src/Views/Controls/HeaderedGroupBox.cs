/*
 * A GroupBox that adds a HeaderActions dependency property, so callers can place any extra object
 * in the header next to the usual Header.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views.Controls
{
    public class HeaderedGroupBox : GroupBox
    {
        public static readonly DependencyProperty HeaderActionsProperty =
            DependencyProperty.Register(nameof(HeaderActions), typeof(object), typeof(HeaderedGroupBox));

        static HeaderedGroupBox()
        {
            // This tells WPF to look up a default style keyed to HeaderedGroupBox instead of
            // GroupBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderedGroupBox),
                new FrameworkPropertyMetadata(typeof(HeaderedGroupBox)));
        }

        public object HeaderActions
        {
            get => GetValue(HeaderActionsProperty);
            set => SetValue(HeaderActionsProperty, value);
        }
    }
}
