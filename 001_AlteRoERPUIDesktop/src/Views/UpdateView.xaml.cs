using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour UpdateView.xaml
    /// </summary>
    public partial class UpdateView
    {
        /// <summary>
        /// The base class and DataContext are left to the XAML part of this partial class.
        /// </summary>
        public UpdateView()
        {
            InitializeComponent();
        }
    }
}
