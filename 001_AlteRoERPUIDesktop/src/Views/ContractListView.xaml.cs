/*
 * Code-behind for the contract list user control. It only loads its XAML layout through
 * InitializeComponent.
 */
using HandyControl.Controls;
using System.Windows;
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour ContractListView.xaml
    /// </summary>
    public partial class ContractListView : UserControl
    {
        public ContractListView()
        {
            InitializeComponent();
        }
    }
}
