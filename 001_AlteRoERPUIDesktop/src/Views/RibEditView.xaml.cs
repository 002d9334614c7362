using HandyControl.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour RibEditView.xaml
    /// </summary>
    public partial class RibEditView : Window
    {
        /// <summary>
        /// A HandyControl window on its own, so it is shown separately from the main window.
        /// </summary>
        public RibEditView()
        {
            InitializeComponent();
        }
    }
}
