/*
 * Window whose code-behind only loads its XAML; no event handlers or state.
 */
namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class FactureEditView : HandyControl.Controls.Window
    {
        public FactureEditView()
        {
            InitializeComponent();
        }
    }
}
