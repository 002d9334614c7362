/*
 * Defines an attached IsDragOver flag that the drag handlers set on whichever element raised the
 * event. The flag turns true on DragEnter and false again on DragLeave or Drop. The user list
 * box's selection is forwarded to the bound InterventionPlanningViewModel through
 * UpdateSelectedUsersHighlight.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class InterventionPlanningView : UserControl
    {
        /// <summary>
        /// An attached bool that defaults to false. It can be set on any DependencyObject, not only
        /// on this view.
        /// </summary>
        public static readonly DependencyProperty IsDragOverProperty =
            DependencyProperty.RegisterAttached("IsDragOver", typeof(bool), typeof(InterventionPlanningView), new PropertyMetadata(false));

        public static bool GetIsDragOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragOverProperty);
        }

        public static void SetIsDragOver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragOverProperty, value);
        }

        public InterventionPlanningView()
        {
            InitializeComponent();
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (sender is DependencyObject d)
                SetIsDragOver(d, true);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            if (sender is DependencyObject d)
                SetIsDragOver(d, false);
        }

        /// <summary>
        /// Drop clears the flag the same way leaving does, so the target does not stay marked after
        /// a completed drop.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (sender is DependencyObject d)
                SetIsDragOver(d, false);
        }

        private void UsersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is InterventionPlanningViewModel vm)
            {
                if (sender is ListBox lb)
                {
                    // The whole current selection is sent, not the added or removed delta. Cast
                    // throws if any selected item is not an InterventionUserToList.
                    var selected = lb.SelectedItems.Cast<InterventionUserToList>().ToList();
                    vm.UpdateSelectedUsersHighlight(selected);
                }
            }
        }
    }
}
