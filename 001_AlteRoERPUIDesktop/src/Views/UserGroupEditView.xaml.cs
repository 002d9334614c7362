using HandyControl.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour UserGroupEditView.xaml
    /// </summary>
    public partial class UserGroupEditView :Window
    {
        /// <summary>
        /// A HandyControl window on its own, so it is shown separately from the main window.
        /// </summary>
        public UserGroupEditView()
        {
            InitializeComponent();
        }
    }
}
