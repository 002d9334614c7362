/*
 * UserControl whose code-behind only loads its XAML; it holds no state or handlers.
 */
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views;

public partial class ArticleSelectView : UserControl
{
    public ArticleSelectView()
    {
        InitializeComponent();
    }
}
