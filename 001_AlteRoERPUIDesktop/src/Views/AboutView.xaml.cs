using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            // Layout and bindings are defined in AboutView.xaml.
            InitializeComponent();
        }
    }
}
