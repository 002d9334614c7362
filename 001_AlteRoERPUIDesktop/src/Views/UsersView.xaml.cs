namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour UsersView.xaml
    /// </summary>
    public partial class UsersView
    {
        /// <summary>
        /// The base class and DataContext are left to the XAML part of this partial class.
        /// </summary>
        public UsersView()
        {
            InitializeComponent();
        }
    }
}
