/*
 * A switch control whose state is a nullable IsChecked, where null is a third, indeterminate state
 * beside true and false. Every change to IsChecked goes through one static callback. That callback
 * first raises the bubbling CheckedChanged event and then runs the optional Command. The other
 * dependency properties only store display settings: a three-state flag, content for each state
 * and two brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace AlteRo.ERP.UI.Desktop.Views.Controls
{
    public partial class StatusSwitch : UserControl
    {
        public StatusSwitch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default value is null, and the property binds two-way by default, so a XAML binding
        /// sends toggles back to its source without setting Mode. WPF calls OnIsCheckedChanged only
        /// when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(StatusSwitch),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// CheckedChanged listeners see the change before the command runs. The command argument is
        /// CommandParameter when it is set, otherwise the new value. For example, going from false
        /// to true with no parameter raises the event with (false, true), then calls
        /// CanExecute(true) and, if that returns true, Execute(true). This also runs when a binding
        /// or code sets the value, not only on a click.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StatusSwitch control)
            {
                bool? newValue = (bool?)e.NewValue;
                bool? oldValue = (bool?)e.OldValue;

                // 1. On déclenche l'événement standard
                control.RaiseEvent(new RoutedPropertyChangedEventArgs<bool?>(oldValue, newValue, CheckedChangedEvent));

                // 2. On exécute la commande si elle existe
                if (control.Command?.CanExecute(control.CommandParameter ?? newValue) == true)
                {
                    // This gets the same argument as CanExecute; when no parameter is set, a
                    // change to indeterminate passes null.
                    control.Command.Execute(control.CommandParameter ?? newValue);
                }
            }
        }

        public static readonly DependencyProperty IsThreeStateProperty =
            DependencyProperty.Register(nameof(IsThreeState), typeof(bool), typeof(StatusSwitch), new PropertyMetadata(false));

        /// <summary>
        /// The content for each state defaults to a French yes, no and unknown, and both brushes
        /// below default to null.
        /// </summary>
        public static readonly DependencyProperty CheckedContentProperty =
            DependencyProperty.Register(nameof(CheckedContent), typeof(object), typeof(StatusSwitch), new PropertyMetadata("Oui"));

        public static readonly DependencyProperty UncheckedContentProperty =
            DependencyProperty.Register(nameof(UncheckedContent), typeof(object), typeof(StatusSwitch), new PropertyMetadata("Non"));

        public static readonly DependencyProperty IndeterminateContentProperty =
            DependencyProperty.Register(nameof(IndeterminateContent), typeof(object), typeof(StatusSwitch), new PropertyMetadata("Inconnu"));

        public bool IsThreeState
        {
            get => (bool)GetValue(IsThreeStateProperty);
            set => SetValue(IsThreeStateProperty, value);
        }

        public object CheckedContent
        {
            get => GetValue(CheckedContentProperty);
            set => SetValue(CheckedContentProperty, value);
        }

        public object UncheckedContent
        {
            get => GetValue(UncheckedContentProperty);
            set => SetValue(UncheckedContentProperty, value);
        }

        public object IndeterminateContent
        {
            get => GetValue(IndeterminateContentProperty);
            set => SetValue(IndeterminateContentProperty, value);
        }

        public static readonly DependencyProperty CheckedBrushProperty =
            DependencyProperty.Register(nameof(CheckedBrush), typeof(Brush), typeof(StatusSwitch), new PropertyMetadata(null));

        public static readonly DependencyProperty UncheckedBrushProperty =
            DependencyProperty.Register(nameof(UncheckedBrush), typeof(Brush), typeof(StatusSwitch), new PropertyMetadata(null));

        public Brush CheckedBrush { get => (Brush)GetValue(CheckedBrushProperty); set => SetValue(CheckedBrushProperty, value); }
        public Brush UncheckedBrush { get => (Brush)GetValue(UncheckedBrushProperty); set => SetValue(UncheckedBrushProperty, value); }

        /// <summary>
        /// The event bubbles, so an ancestor can handle CheckedChanged from any StatusSwitch inside
        /// it, reading the old and new nullable values.
        /// </summary>
        public static readonly RoutedEvent CheckedChangedEvent =
            EventManager.RegisterRoutedEvent("CheckedChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<bool?>), typeof(StatusSwitch));

        public event RoutedPropertyChangedEventHandler<bool?> CheckedChanged
        {
            add => AddHandler(CheckedChangedEvent, value);
            remove => RemoveHandler(CheckedChangedEvent, value);
        }

        /// <summary>
        /// This is optional, and the null-conditional check in OnIsCheckedChanged skips it when it
        /// is unset.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(StatusSwitch));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(StatusSwitch));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
