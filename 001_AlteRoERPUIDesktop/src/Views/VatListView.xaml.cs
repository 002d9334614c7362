namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour VatListView.xaml
    /// </summary>
    public partial class VatListView
    {
        public VatListView()
        {
            InitializeComponent();
        }
    }
}
