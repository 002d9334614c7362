/*
 * The main window takes its view model through its constructor and sets it as DataContext.
 */
using AlteRo.ERP.UI.Desktop.ViewModels;
using System.Windows;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class MainWindow : HandyControl.Controls.Window
    {
        public MainWindow(MainViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
