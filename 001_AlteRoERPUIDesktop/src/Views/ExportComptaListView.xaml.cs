/*
 * UserControl whose code-behind only loads its XAML; it holds no state or handlers here.
 */
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class ExportComptaListView : UserControl
    {
        public ExportComptaListView()
        {
            InitializeComponent();
        }
    }
}
