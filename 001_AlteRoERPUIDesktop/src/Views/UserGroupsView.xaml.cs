namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour UserGroupsView.xaml
    /// </summary>
    public partial class UserGroupsView
    {
        /// <summary>
        /// The base class and DataContext are left to the XAML part of this partial class.
        /// </summary>
        public UserGroupsView()
        {
            InitializeComponent();
        }
    }
}
