// Stand-in for the in-house Accecia framework: the search box that shows an IAsyncSuggestionProvider's answers (Accecia.Framework.Net.UI.WPF.Controls).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;

namespace Accecia.Framework.Net.UI.WPF.Controls
{
    /// <summary>
    /// Attached behaviour that turns a ComboBox into a search box fed by an
    /// IAsyncSuggestionProvider: the typed text is sent to the provider and its answers become the
    /// items. The chosen item goes through SelectedItem, set only when the user picks an item or
    /// empties the text, so a search that drops the current item does not clear the view model.
    /// </summary>
    public static class SuggestionBoxHelper
    {
        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.RegisterAttached("Provider", typeof(IAsyncSuggestionProvider), typeof(SuggestionBoxHelper),
                new PropertyMetadata(null, OnProviderChanged));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(SuggestionBoxHelper),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static IAsyncSuggestionProvider? GetProvider(DependencyObject obj) => (IAsyncSuggestionProvider?)obj.GetValue(ProviderProperty);

        public static void SetProvider(DependencyObject obj, IAsyncSuggestionProvider? value) => obj.SetValue(ProviderProperty, value);

        public static object? GetSelectedItem(DependencyObject obj) => obj.GetValue(SelectedItemProperty);

        public static void SetSelectedItem(DependencyObject obj, object? value) => obj.SetValue(SelectedItemProperty, value);

        /// <summary>
        /// The handlers are wired once, the first time a provider is set.
        /// </summary>
        private static void OnProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ComboBox comboBox || e.OldValue != null)
                return;

            comboBox.IsEditable = true;
            comboBox.IsTextSearchEnabled = false;
            comboBox.KeyUp += OnKeyUp;
            comboBox.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// The view model's item is put among the items so the ComboBox can show it.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ComboBox comboBox || Equals(comboBox.SelectedItem, e.NewValue))
                return;

            if (e.NewValue != null && !comboBox.Items.Contains(e.NewValue))
                comboBox.ItemsSource = new[] { e.NewValue };
            comboBox.SelectedItem = e.NewValue;
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            if (comboBox.SelectedItem != null && !Equals(comboBox.SelectedItem, GetSelectedItem(comboBox)))
                comboBox.SetCurrentValue(SelectedItemProperty, comboBox.SelectedItem);
        }

        /// <summary>
        /// Only keys the user types ask for suggestions; text set by a selection asks nothing. An
        /// answer is dropped when the text has changed again while it was awaited. Replacing the
        /// items clears the selection and so the text, which is then put back.
        /// </summary>
        private static async void OnKeyUp(object sender, KeyEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            if (e.Key is Key.Up or Key.Down or Key.Enter or Key.Escape or Key.Tab || GetProvider(comboBox) is not { } provider)
                return;

            string filter = comboBox.Text;
            if (string.IsNullOrEmpty(filter))
            {
                comboBox.SetCurrentValue(SelectedItemProperty, null);
                return;
            }

            var suggestions = (await provider.GetSuggestionsAsync(filter)).Cast<object>().ToList();
            if (comboBox.Text != filter)
                return;

            comboBox.ItemsSource = suggestions;
            comboBox.Text = filter;
            if (comboBox.Template?.FindName("PART_EditableTextBox", comboBox) is TextBox textBox)
                textBox.CaretIndex = filter.Length;
            comboBox.IsDropDownOpen = suggestions.Count > 0;
        }
    }
}
