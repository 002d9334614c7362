/*
 * Code-behind for the user edit window, a HandyControl Window that only loads its XAML components.
 */
using System.Windows.Controls;
using HandyControl.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour UserEditView.xaml
    /// </summary>
    public partial class UserEditView : Window
    {
        public UserEditView()
        {
            InitializeComponent();
        }
    }
}
