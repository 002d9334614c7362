using HandyControl.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour CompanyEditView.xaml
    /// </summary>
    public partial class CompanyEditView : Window
    {
        /// <summary>
        /// A HandyControl window on its own, so it is shown separately from the main window.
        /// </summary>
        public CompanyEditView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typing in the numbering format re-evaluates which fields may still be inserted.
        /// </summary>
        private void NumFormatTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            (DataContext as ViewModels.CompanyEditViewModel)?.NumFormatTextChangedCommand.Execute(null);
        }
    }
}
