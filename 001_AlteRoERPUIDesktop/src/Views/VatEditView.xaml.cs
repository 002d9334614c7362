using HandyControl.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour VatEditView.xaml
    /// </summary>
    public partial class VatEditView : Window
    {
        public VatEditView()
        {
            InitializeComponent();
        }
    }
}
