/*
 * Code-behind for the validation dialog user control; its constructor only loads the components
 * defined in XAML.
 */
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class ValidationDialogView : UserControl
    {
        /// <summary>
        /// Logique d'interaction pour ValidationDialogView.xaml
        /// </summary>
        public ValidationDialogView()
        {
            InitializeComponent();
        }
    }
}
