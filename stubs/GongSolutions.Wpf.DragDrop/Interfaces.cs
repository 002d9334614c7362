// Stand-in for GongSolutions.Wpf.DragDrop (not served by any registry reachable here): handler and drag/drop description contracts.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

namespace GongSolutions.Wpf.DragDrop;

/// <summary>Decides what a drop target accepts and carries out drops on it.</summary>
public interface IDropTarget
{
    /// <summary>Called while the pointer moves over the target; set <see cref="IDropInfo.Effects"/> to accept.</summary>
    void DragOver(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo);

    /// <summary>Called when the pointer comes over the target; by default answers like <see cref="DragOver"/>.</summary>
    void DragEnter(IDropInfo dropInfo) => DragOver(dropInfo);

    /// <summary>Called when the pointer leaves the target; by default there is nothing to undo.</summary>
    void DragLeave(IDropInfo dropInfo)
    {
    }
}

/// <summary>Decides whether and what a drag source drags, and hears how the drag ended.</summary>
public interface IDragSource
{
    /// <summary>Called with <see cref="IDragInfo.Data"/> holding the pressed item (or the selected items).</summary>
    bool CanStartDrag(IDragInfo dragInfo);

    /// <summary>Sets the dragged <see cref="IDragInfo.Data"/> and the allowed <see cref="IDragInfo.Effects"/>.</summary>
    void StartDrag(IDragInfo dragInfo);

    /// <summary>Called after a drop target of this library took the data.</summary>
    void Dropped(IDropInfo dropInfo);

    /// <summary>Called last, with the effect the drop target applied.</summary>
    void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

    /// <summary>Called when the drag ended without a drop on a target of this library.</summary>
    void DragCancelled();

    /// <summary>Returns true when the exception is handled and must not propagate.</summary>
    bool TryCatchOccurredException(Exception exception);
}

/// <summary>What is being dragged, and from where.</summary>
public interface IDragInfo
{
    object? Data { get; set; }

    DragDropEffects Effects { get; set; }

    object? SourceItem { get; }

    IEnumerable SourceItems { get; }

    IEnumerable? SourceCollection { get; }

    UIElement VisualSource { get; }
}

/// <summary>The dragged data and the place under the pointer on a drop target.</summary>
public interface IDropInfo
{
    /// <summary>The dragged data when the drag started from this library's source, otherwise the <see cref="IDataObject"/>.</summary>
    object? Data { get; }

    IDragInfo? DragInfo { get; }

    DragDropEffects Effects { get; set; }

    /// <summary>A <see cref="DropTargetAdorner"/> type to show while over the target, or null for none.</summary>
    Type? DropTargetAdorner { get; set; }

    /// <summary>The element that has IsDropTarget set.</summary>
    UIElement VisualTarget { get; }

    /// <summary>The pointer position relative to <see cref="VisualTarget"/>.</summary>
    Point DropPosition { get; }

    /// <summary>The item whose container is under the pointer, in the innermost ItemsControl.</summary>
    object? TargetItem { get; }

    UIElement? VisualTargetItem { get; }

    IEnumerable? TargetCollection { get; }

    /// <summary>Where a dropped item would go in <see cref="TargetCollection"/>: before or after the target item.</summary>
    int InsertIndex { get; }

    Orientation VisualTargetOrientation { get; }
}
