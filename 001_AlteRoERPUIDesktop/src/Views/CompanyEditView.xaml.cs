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
    }
}
