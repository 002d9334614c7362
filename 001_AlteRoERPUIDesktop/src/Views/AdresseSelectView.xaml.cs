/*
 * Code-behind for a user control whose constructor just loads its XAML.
 */
using System.Windows.Controls;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views;

public partial class AdresseSelectView : UserControl
{
    public AdresseSelectView()
    {
        InitializeComponent();
    }
}
