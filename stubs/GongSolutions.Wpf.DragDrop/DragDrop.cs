// Stand-in for GongSolutions.Wpf.DragDrop (not served by any registry reachable here): attached properties wiring WPF drag and drop to handlers.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop;

/// <summary>
/// Attached properties that make an element (usually an ItemsControl) a drag source or a drop
/// target. Without a handler, items are moved (or copied) between the bound lists.
/// </summary>
public static class DragDrop
{
    private const string DataFormat = "GongSolutions.Wpf.DragDrop";

    /// <summary>
    /// Only these four attached properties are registered in this stub. The library also offers
    /// others, such as ones that show an adorner with the dragged items under the pointer. This
    /// stub never draws such a preview.
    /// </summary>
    public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
        "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

    public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
        "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

    public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
        "DragHandler", typeof(IDragSource), typeof(DragDrop));

    public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
        "DropHandler", typeof(IDropTarget), typeof(DragDrop));

    private static UIElement? _pressedSource;
    private static DependencyObject? _pressedElement;
    private static Point _pressedAt;
    private static DragInfo? _currentDrag;
    private static DropInfo? _lastDrop;
    private static DragDropEffects _lastEffects;
    private static DropTargetAdorner? _adorner;

    public static bool GetIsDragSource(DependencyObject obj) => (bool)obj.GetValue(IsDragSourceProperty);

    public static void SetIsDragSource(DependencyObject obj, bool value) => obj.SetValue(IsDragSourceProperty, value);

    public static bool GetIsDropTarget(DependencyObject obj) => (bool)obj.GetValue(IsDropTargetProperty);

    public static void SetIsDropTarget(DependencyObject obj, bool value) => obj.SetValue(IsDropTargetProperty, value);

    public static IDragSource? GetDragHandler(DependencyObject obj) => (IDragSource?)obj.GetValue(DragHandlerProperty);

    public static void SetDragHandler(DependencyObject obj, IDragSource? value) => obj.SetValue(DragHandlerProperty, value);

    public static IDropTarget? GetDropHandler(DependencyObject obj) => (IDropTarget?)obj.GetValue(DropHandlerProperty);

    public static void SetDropHandler(DependencyObject obj, IDropTarget? value) => obj.SetValue(DropHandlerProperty, value);

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
            return;
        element.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
        element.PreviewMouseMove -= OnSourceMouseMove;
        element.PreviewMouseLeftButtonUp -= OnSourceMouseUp;
        if (!(bool)e.NewValue)
            return;
        element.PreviewMouseLeftButtonDown += OnSourceMouseDown;
        element.PreviewMouseMove += OnSourceMouseMove;
        element.PreviewMouseLeftButtonUp += OnSourceMouseUp;
    }

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
            return;
        element.DragEnter -= OnDragEnter;
        element.DragOver -= OnDragOver;
        element.DragLeave -= OnDragLeave;
        element.Drop -= OnDrop;
        element.AllowDrop = (bool)e.NewValue;
        if (!element.AllowDrop)
            return;
        element.DragEnter += OnDragEnter;
        element.DragOver += OnDragOver;
        element.DragLeave += OnDragLeave;
        element.Drop += OnDrop;
    }

    // ---------- Drag source ----------

    private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Tunnelling reaches the outer sources first, so the innermost one is recorded last.
        // Presses on a scroll bar or in a text input keep their own meaning and start no drag.
        var pressed = e.OriginalSource as DependencyObject;
        var onOwnGesture = Ancestors(pressed, (DependencyObject)sender).Any(a => a is ScrollBar or TextBoxBase or PasswordBox);
        _pressedSource = e.ClickCount == 1 && !onOwnGesture ? (UIElement)sender : null;
        _pressedElement = pressed;
        _pressedAt = e.GetPosition((UIElement)sender);
    }

    private static void OnSourceMouseUp(object sender, MouseButtonEventArgs e) => _pressedSource = null;

    private static void OnSourceMouseMove(object sender, MouseEventArgs e)
    {
        if (_pressedSource is not { } source || !ReferenceEquals(sender, source) || e.LeftButton != MouseButtonState.Pressed)
            return;
        var delta = e.GetPosition(source) - _pressedAt;
        if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;
        _pressedSource = null;
        if (DragInfo.Create(source, _pressedElement) is { } info)
            DoDrag(info, GetDragHandler(source));
    }

    private static void DoDrag(DragInfo info, IDragSource? handler)
    {
        try
        {
            if (!(handler?.CanStartDrag(info) ?? info.Data is not null))
                return;
            handler?.StartDrag(info);
            if (info.Data is null || info.Effects == DragDropEffects.None)
                return;

            _currentDrag = info;
            _lastDrop = null;
            var data = info.Data as IDataObject ?? new DataObject(DataFormat, info.Data);
            var result = System.Windows.DragDrop.DoDragDrop(info.VisualSource, data, info.Effects);
            if (_lastDrop is not null)
                handler?.Dropped(_lastDrop);
            else
                handler?.DragCancelled();
            handler?.DragDropOperationFinished(result, info);
        }
        catch (Exception ex) when (handler?.TryCatchOccurredException(ex) == true)
        {
            // The handler took care of it.
        }
        finally
        {
            _currentDrag = null;
            _lastDrop = null;
            RemoveAdorner();
        }
    }

    // ---------- Drop target ----------

    private static void OnDragEnter(object sender, DragEventArgs e) => OnOver(sender, e, (h, i) => h.DragEnter(i));

    private static void OnDragOver(object sender, DragEventArgs e) => OnOver(sender, e, (h, i) => h.DragOver(i));

    private static void OnOver(object sender, DragEventArgs e, Action<IDropTarget, IDropInfo> call)
    {
        var target = (UIElement)sender;
        var info = new DropInfo(target, e, _currentDrag);
        if (GetDropHandler(target) is { } handler)
            call(handler, info);
        else
            DefaultDragOver(info);
        e.Effects = _lastEffects = info.Effects & e.AllowedEffects;
        ShowAdorner(e.Effects == DragDropEffects.None ? null : info);
        e.Handled = true;
    }

    private static void OnDragLeave(object sender, DragEventArgs e)
    {
        RemoveAdorner();
        var target = (UIElement)sender;
        GetDropHandler(target)?.DragLeave(new DropInfo(target, e, _currentDrag));
        e.Handled = true;
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        RemoveAdorner();
        var target = (UIElement)sender;
        var info = new DropInfo(target, e, _currentDrag) { Effects = _lastEffects };
        if (GetDropHandler(target) is { } handler)
            handler.Drop(info);
        else
            DefaultDrop(info);
        e.Effects = info.Effects & e.AllowedEffects;
        if (_currentDrag is not null)
            _lastDrop = info;
        e.Handled = true;
    }

    /// <summary>Accepts items dragged from this library's sources when the target list can hold them.</summary>
    private static void DefaultDragOver(DropInfo info)
    {
        if (info.DragInfo is not { } drag || info.TargetCollection is not IList { IsReadOnly: false, IsFixedSize: false } target)
            return;
        var itemType = target.GetType().GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?
            .GetGenericArguments()[0] ?? typeof(object);
        if (!drag.SourceItems.Cast<object>().All(itemType.IsInstanceOfType))
            return;
        // Here the choice between move and copy depends only on whether the source list can
        // change, and the Ctrl key is ignored. The library's default drop handler differs: it
        // copies when the copy key, Ctrl by default, is held during the drag.
        info.Effects = drag.SourceCollection is IList { IsReadOnly: false, IsFixedSize: false } ? DragDropEffects.Move : DragDropEffects.Copy;
        info.DropTargetAdorner = DropTargetAdorners.Insert;
    }

    /// <summary>Inserts the dragged items at the insert index, removing them from their list on a move.</summary>
    private static void DefaultDrop(DropInfo info)
    {
        if (info.DragInfo is not { } drag || info.TargetCollection is not IList target || info.Effects == DragDropEffects.None)
            return;
        var index = info.InsertIndex;
        foreach (var item in drag.SourceItems.Cast<object>().ToList())
        {
            if (info.Effects.HasFlag(DragDropEffects.Move) && drag.SourceCollection is IList source && source.IndexOf(item) is var old and >= 0)
            {
                source.RemoveAt(old);
                if (ReferenceEquals(source, target) && old < index)
                    index--;
            }
            target.Insert(Math.Min(index++, target.Count), item);
        }
    }

    private static void ShowAdorner(DropInfo? info)
    {
        if (info?.DropTargetAdorner is not { } type || !typeof(DropTargetAdorner).IsAssignableFrom(type))
        {
            RemoveAdorner();
            return;
        }
        if (_adorner is not null && _adorner.GetType() == type && ReferenceEquals(_adorner.AdornedElement, info.VisualTarget))
        {
            _adorner.DropInfo = info;
            return;
        }
        RemoveAdorner();
        if (AdornerLayer.GetAdornerLayer(info.VisualTarget) is not { } layer)
            return;
        _adorner = (DropTargetAdorner)Activator.CreateInstance(type, info.VisualTarget, info)!;
        layer.Add(_adorner);
    }

    private static void RemoveAdorner()
    {
        if (_adorner is null)
            return;
        AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
        _adorner = null;
    }

    /// <summary>The element and its parents up to, not including, <paramref name="stop"/>.</summary>
    internal static IEnumerable<DependencyObject> Ancestors(DependencyObject? element, DependencyObject stop)
    {
        for (var d = element; d is not null && !ReferenceEquals(d, stop); d = Parent(d))
            yield return d;
    }

    private static DependencyObject? Parent(DependencyObject d) =>
        d is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
            ? System.Windows.Media.VisualTreeHelper.GetParent(d)
            : LogicalTreeHelper.GetParent(d);

    private sealed class DragInfo : IDragInfo
    {
        private DragInfo(UIElement source, object? item, IList items, IEnumerable? collection)
        {
            VisualSource = source;
            SourceItem = item;
            SourceItems = items;
            SourceCollection = collection;
            Data = items.Count > 1 ? items : item;
        }

        public object? Data { get; set; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.Copy | DragDropEffects.Move;

        public object? SourceItem { get; }

        public IEnumerable SourceItems { get; }

        public IEnumerable? SourceCollection { get; }

        public UIElement VisualSource { get; }

        /// <summary>The item pressed in an ItemsControl (with the selection it belongs to), or the source's data context.</summary>
        public static DragInfo? Create(UIElement source, DependencyObject? pressed)
        {
            if (source is not ItemsControl itemsControl)
            {
                var context = (source as FrameworkElement)?.DataContext;
                return context is null ? null : new DragInfo(source, context, new List<object> { context }, null);
            }
            if (pressed is null || itemsControl.ContainerFromElement(pressed) is not { } container)
                return null;
            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
                return null;
            var selection = itemsControl switch
            {
                ListBox listBox => listBox.SelectedItems,
                MultiSelector multiSelector => multiSelector.SelectedItems,
                _ => null,
            };
            var items = selection is not null && selection.Count > 1 && selection.Contains(item)
                ? selection.Cast<object>().ToList()
                : new List<object> { item };
            return new DragInfo(source, item, items, itemsControl.ItemsSource ?? itemsControl.Items);
        }
    }

    private sealed class DropInfo : IDropInfo
    {
        public DropInfo(UIElement target, DragEventArgs e, DragInfo? drag)
        {
            VisualTarget = target;
            DragInfo = drag;
            Data = drag is not null ? drag.Data : e.Data;
            DropPosition = e.GetPosition(target);

            var hit = target.InputHitTest(DropPosition) as DependencyObject;
            foreach (var element in Ancestors(hit, target))
            {
                if (ItemsControl.ItemsControlFromItemContainer(element) is not { } owner || element is not UIElement container)
                    continue;
                var item = owner.ItemContainerGenerator.ItemFromContainer(container);
                if (item == DependencyProperty.UnsetValue)
                    continue;
                TargetItem = item;
                VisualTargetItem = container;
                TargetCollection = owner.ItemsSource ?? owner.Items;
                VisualTargetOrientation = OrientationOf(System.Windows.Media.VisualTreeHelper.GetParent(container));
                var p = target.TranslatePoint(DropPosition, container);
                var after = VisualTargetOrientation == Orientation.Horizontal
                    ? p.X > container.RenderSize.Width / 2
                    : p.Y > container.RenderSize.Height / 2;
                InsertIndex = owner.ItemContainerGenerator.IndexFromContainer(container) + (after ? 1 : 0);
                return;
            }
            if (target is ItemsControl itemsControl)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                InsertIndex = itemsControl.Items.Count;
                VisualTargetOrientation = OrientationOf(itemsControl.ItemContainerGenerator.ContainerFromIndex(0) is { } first
                    ? System.Windows.Media.VisualTreeHelper.GetParent(first)
                    : null);
            }
        }

        public object? Data { get; }

        public IDragInfo? DragInfo { get; }

        public DragDropEffects Effects { get; set; }

        public Type? DropTargetAdorner { get; set; }

        public UIElement VisualTarget { get; }

        public Point DropPosition { get; }

        public object? TargetItem { get; }

        public UIElement? VisualTargetItem { get; }

        public IEnumerable? TargetCollection { get; }

        public int InsertIndex { get; }

        public Orientation VisualTargetOrientation { get; }

        private static Orientation OrientationOf(DependencyObject? panel) => panel switch
        {
            StackPanel stackPanel => stackPanel.Orientation,
            VirtualizingStackPanel virtualizingPanel => virtualizingPanel.Orientation,
            WrapPanel wrapPanel => wrapPanel.Orientation,
            _ => Orientation.Vertical,
        };
    }
}
