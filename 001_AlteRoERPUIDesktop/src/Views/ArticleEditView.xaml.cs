using System.Windows;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class ArticleEditView : HandyControl.Controls.Window
    {
        /// <summary>
        /// Code-behind only builds the XAML and hands dropped files to the bound DataContext.
        /// </summary>
        public ArticleEditView()
        {
            InitializeComponent();
        }

        private async void Attachments_Drop(object sender, DragEventArgs e)
        {
            if (DataContext is ArticleEditViewModel vm && e.Data.GetData(DataFormats.FileDrop) is string[] filePaths)
                await vm.AddDroppedFilesAsync(filePaths);
        }
    }
}
