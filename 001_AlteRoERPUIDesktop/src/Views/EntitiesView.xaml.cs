/*
 * Code-behind for a user control whose constructor loads its XAML.
 */
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class EntitiesView : UserControl
    {
        public EntitiesView()
        {
            InitializeComponent();
        }
    }
}
