// Stand-in for HandyControl (not served by any registry reachable here): a multi-selection list.
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls;

/// <summary>
/// A list where each click toggles an item in or out of <see cref="ListBox.SelectedItems"/>,
/// which is an <see cref="System.Collections.IList"/> raising collection-changed notifications.
/// </summary>
public class CheckComboBox : ListBox
{
    static CheckComboBox()
    {
        SelectionModeProperty.OverrideMetadata(typeof(CheckComboBox), new FrameworkPropertyMetadata(SelectionMode.Multiple));
    }
}
