// Stand-in for GongSolutions.Wpf.DragDrop (not served by any registry reachable here): visual feedback over drop targets.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop;

/// <summary>The adorner types a drop handler can pick through <see cref="IDropInfo.DropTargetAdorner"/>.</summary>
public static class DropTargetAdorners
{
    /// <summary>A line where the item would be inserted.</summary>
    public static Type Insert => typeof(DropTargetInsertionAdorner);

    /// <summary>A frame around the item under the pointer.</summary>
    public static Type Highlight => typeof(DropTargetHighlightAdorner);
}

/// <summary>Base of drop feedback adorners; drawn over <see cref="IDropInfo.VisualTarget"/>.</summary>
public abstract class DropTargetAdorner : Adorner
{
    protected static readonly Pen Pen = CreatePen();
    private IDropInfo _dropInfo;

    protected DropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
        : base(adornedElement)
    {
        _dropInfo = dropInfo;
        IsHitTestVisible = false;
    }

    public IDropInfo DropInfo
    {
        get => _dropInfo;
        set
        {
            _dropInfo = value;
            InvalidateVisual();
        }
    }

    /// <summary>Bounds of the target item in the adorned element, or null when the pointer is over no item.</summary>
    protected Rect? TargetItemBounds => DropInfo.VisualTargetItem is { } item
        ? new Rect(item.TranslatePoint(default, AdornedElement), item.RenderSize)
        : null;

    private static Pen CreatePen()
    {
        var pen = new Pen(new SolidColorBrush(Color.FromRgb(0x1E, 0x88, 0xE5)), 2);
        pen.Freeze();
        return pen;
    }
}

public sealed class DropTargetInsertionAdorner(UIElement adornedElement, IDropInfo dropInfo)
    : DropTargetAdorner(adornedElement, dropInfo)
{
    protected override void OnRender(DrawingContext drawingContext)
    {
        if (TargetItemBounds is not { } r)
        {
            drawingContext.DrawRectangle(null, Pen, new Rect(AdornedElement.RenderSize));
            return;
        }
        var p = DropInfo.DropPosition;
        if (DropInfo.VisualTargetOrientation == Orientation.Horizontal)
        {
            var x = p.X > r.Left + r.Width / 2 ? r.Right : r.Left;
            drawingContext.DrawLine(Pen, new Point(x, r.Top), new Point(x, r.Bottom));
        }
        else
        {
            var y = p.Y > r.Top + r.Height / 2 ? r.Bottom : r.Top;
            drawingContext.DrawLine(Pen, new Point(r.Left, y), new Point(r.Right, y));
        }
    }
}

public sealed class DropTargetHighlightAdorner(UIElement adornedElement, IDropInfo dropInfo)
    : DropTargetAdorner(adornedElement, dropInfo)
{
    private static readonly Brush Fill = CreateFill();

    protected override void OnRender(DrawingContext drawingContext) =>
        drawingContext.DrawRoundedRectangle(Fill, Pen, TargetItemBounds ?? new Rect(AdornedElement.RenderSize), 2, 2);

    private static Brush CreateFill()
    {
        var brush = new SolidColorBrush(Color.FromArgb(0x30, 0x1E, 0x88, 0xE5));
        brush.Freeze();
        return brush;
    }
}
