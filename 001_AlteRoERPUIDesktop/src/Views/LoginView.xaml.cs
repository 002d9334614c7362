using System.Windows;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views;
/// <summary>
/// Interaction logic for LoginView.xaml
/// </summary>
public partial class LoginView
{
    /// <summary>
    /// Code-behind only builds the XAML; sign-in is handled by the bound DataContext.
    /// </summary>
    public LoginView()
    {
        InitializeComponent();
    }
}
