/*
 * Keeps two views of a HandyControl CheckComboBox's selection in step: the bool IsSelected
 * property on each item of ItemsSource, and the control's SelectedItems collection. Setting the
 * public attached flag to true subscribes handlers to changes in Items, in SelectedItems, in the
 * ItemsSource value, in each item's IsSelected, and to Loaded and Unloaded. Each handler is stored
 * per control in a private attached property so it can be removed later. A change coming from the
 * items reaches SynchronizeSelection, which rebuilds SelectedItems from the flags on the
 * dispatcher. A change in SelectedItems writes IsSelected back through reflection. IsSynchronizing
 * stops the rebuild from echoing back into that second path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls; 

namespace AlteRo.ERP.UI.Desktop.Behaviors
{
    public static class CheckComboBoxHelper
    {
        /// <summary>
        /// Public switch for the whole mechanism: true wires every subscription and runs a first
        /// synchronization, false removes them through CleanUpEvents; on any element other than a
        /// CheckComboBox it does nothing.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsBindingFixProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItemsBindingFix",
                typeof(bool),
                typeof(CheckComboBoxHelper),
                new PropertyMetadata(false, OnSelectedItemsBindingFixChanged));

        /// <summary>
        /// Holds the Items handler so the same delegate instance can be unsubscribed; when it is
        /// null, Loaded takes that as the sign that the control was unloaded and must be wired
        /// again.
        /// </summary>
        private static readonly DependencyProperty CollectionChangedHandlerProperty =
            DependencyProperty.RegisterAttached(
                "CollectionChangedHandler",
                typeof(NotifyCollectionChangedEventHandler),
                typeof(CheckComboBoxHelper),
                new PropertyMetadata(null));

        /// <summary>
        /// Holds the SelectedItems handler for the same reason: removing a handler needs the same
        /// delegate instance that was added.
        /// </summary>
        private static readonly DependencyProperty SelectedItemsChangedHandlerProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItemsChangedHandler",
                typeof(NotifyCollectionChangedEventHandler),
                typeof(CheckComboBoxHelper),
                new PropertyMetadata(null));

        /// <summary>
        /// Follows each item's IsSelected, so a flag set from code (a select-all, say) reaches
        /// SelectedItems.
        /// </summary>
        private static readonly DependencyProperty ItemPropertyChangedHandlerProperty =
            DependencyProperty.RegisterAttached(
                "ItemPropertyChangedHandler",
                typeof(EventHandler<PropertyChangedEventArgs>),
                typeof(CheckComboBoxHelper),
                new PropertyMetadata(null));

        /// <summary>
        /// True while SelectedItems or the IsSelected flags are being written here, so the
        /// SelectedItems handler ignores the changes this code makes itself.
        /// </summary>
        private static readonly DependencyProperty IsSynchronizingProperty =
            DependencyProperty.RegisterAttached(
                "IsSynchronizing",
                typeof(bool),
                typeof(CheckComboBoxHelper),
                new PropertyMetadata(false));

        public static bool GetSelectedItemsBindingFix(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectedItemsBindingFixProperty);
        }

        public static void SetSelectedItemsBindingFix(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectedItemsBindingFixProperty, value);
        }

        private static bool GetIsSynchronizing(CheckComboBox obj)
        {
            return (bool)obj.GetValue(IsSynchronizingProperty);
        }

        private static void SetIsSynchronizing(CheckComboBox obj, bool value)
        {
            obj.SetValue(IsSynchronizingProperty, value);
        }

        /// <summary>
        /// Runs each time the flag changes, and again from Loaded with hand-made arguments when an
        /// unloaded control comes back.
        /// </summary>
        private static void OnSelectedItemsBindingFixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not CheckComboBox checkComboBox)
                return;

            if ((bool)e.NewValue)
            {
                checkComboBox.Loaded += CheckComboBox_Loaded;
                checkComboBox.Unloaded += CheckComboBox_Unloaded;

                // Suivre les changements de propri?t? ItemsSource
                var itemsSourceProp = DependencyPropertyDescriptor.FromProperty(
                    ItemsControl.ItemsSourceProperty, typeof(CheckComboBox));
                // Fires when ItemsSource is given a new value, a case the Items CollectionChanged
                // event does not report as a swap of collections; CleanUpEvents removes it again.
                itemsSourceProp?.AddValueChanged(checkComboBox, OnItemsSourceChanged);

                // Cr?er et stocker les gestionnaires d'?v?nements
                var collectionChangedHandler = checkComboBox.GetValue(CollectionChangedHandlerProperty) as NotifyCollectionChangedEventHandler;
                // Handlers are created once per wiring; after CleanUpEvents clears them, the next
                // wiring makes a fresh pair. The item-level IsSelected handler is created in the
                // same step, so the two exist together.
                if (collectionChangedHandler == null)
                {
                    // Any add, remove or reset in Items ignores the event arguments and reruns a
                    // full synchronization from the flags.
                    collectionChangedHandler = new NotifyCollectionChangedEventHandler((s, args) =>
                    {
                        SynchronizeSelection(checkComboBox);
                    });
                    checkComboBox.SetValue(CollectionChangedHandlerProperty, collectionChangedHandler);
                    checkComboBox.SetValue(ItemPropertyChangedHandlerProperty,
                        new EventHandler<PropertyChangedEventArgs>((s, args) => SynchronizeSelection(checkComboBox)));
                }

                // IMPORTANT : S'abonner d?s le d?but ? Items pour capter les changements de la collection
                if (checkComboBox.Items is INotifyCollectionChanged coll)
                {
                    // Removing before adding keeps a single subscription when this code runs twice
                    // on the same collection; removing a handler that was never added changes
                    // nothing.
                    coll.CollectionChanged -= collectionChangedHandler; // Emp?cher double abonnement
                    coll.CollectionChanged += collectionChangedHandler;
                }

                var selectedItemsChangedHandler = checkComboBox.GetValue(SelectedItemsChangedHandlerProperty) as NotifyCollectionChangedEventHandler;
                if (selectedItemsChangedHandler == null)
                {
                    // Handles the other direction: when SelectedItems changes, the affected items
                    // get their IsSelected set to match.
                    selectedItemsChangedHandler = new NotifyCollectionChangedEventHandler((s, args) =>
                    {
                        // Returns when SynchronizeSelection or this handler is already writing, so
                        // its Clear and Add calls are not mirrored back onto the items.
                        if (GetIsSynchronizing(checkComboBox))
                            return; // ?viter une boucle infinie

                        try
                        {
                            SetIsSynchronizing(checkComboBox, true);

                            // Synchroniser les propri?t?s IsSelected selon SelectedItems
                            if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
                            {
                                // Items dropped from SelectedItems are cleared; an item whose type
                                // has no writable IsSelected property is skipped, not reported.
                                foreach (var item in args.OldItems)
                                {
                                    var isSelectedProp = item.GetType().GetProperty("IsSelected");
                                    if (isSelectedProp != null && isSelectedProp.CanWrite)
                                    {
                                        isSelectedProp.SetValue(item, false);
                                    }
                                }
                            }
                            else if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                            {
                                foreach (var item in args.NewItems)
                                {
                                    var isSelectedProp = item.GetType().GetProperty("IsSelected");
                                    if (isSelectedProp != null && isSelectedProp.CanWrite)
                                    {
                                        isSelectedProp.SetValue(item, true);
                                    }
                                }
                            }
                            else if (args.Action == NotifyCollectionChangedAction.Replace)
                            {
                                // A Replace clears the outgoing items before setting the incoming
                                // ones; if the same item appears on both sides, it ends up
                                // selected.
                                if (args.OldItems != null)
                                {
                                    foreach (var item in args.OldItems)
                                    {
                                        var isSelectedProp = item.GetType().GetProperty("IsSelected");
                                        if (isSelectedProp != null && isSelectedProp.CanWrite)
                                        {
                                            isSelectedProp.SetValue(item, false);
                                        }
                                    }
                                }
                                if (args.NewItems != null)
                                {
                                    foreach (var item in args.NewItems)
                                    {
                                        var isSelectedProp = item.GetType().GetProperty("IsSelected");
                                        if (isSelectedProp != null && isSelectedProp.CanWrite)
                                        {
                                            isSelectedProp.SetValue(item, true);
                                        }
                                    }
                                }
                            }
                            else if (args.Action == NotifyCollectionChangedAction.Reset)
                            {
                                // Reset: re-evaluate every item of ItemsSource against SelectedItems
                                if (checkComboBox.ItemsSource != null)
                                {
                                    foreach (var item in checkComboBox.ItemsSource)
                                    {
                                        if (item != null)
                                        {
                                            bool shouldBeSelected = checkComboBox.SelectedItems.Contains(item);
                                            
                                            var isSelectedProp = item.GetType().GetProperty("IsSelected");
                                            if (isSelectedProp != null && isSelectedProp.CanWrite)
                                            {
                                                isSelectedProp.SetValue(item, shouldBeSelected);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Cleared in finally, so a property setter that throws does not leave
                            // the handler muted for good.
                            SetIsSynchronizing(checkComboBox, false);
                        }
                    });
                    checkComboBox.SetValue(SelectedItemsChangedHandlerProperty, selectedItemsChangedHandler);
                }

                // IMPORTANT : S'abonner d?s le d?but aux changements de SelectedItems
                if (checkComboBox.SelectedItems is INotifyCollectionChanged selectedItemsColl)
                {
                    selectedItemsColl.CollectionChanged -= selectedItemsChangedHandler;
                    selectedItemsColl.CollectionChanged += selectedItemsChangedHandler;
                }

                // Synchroniser imm?diatement
                SynchronizeSelection(checkComboBox);
            }
            else
            {
                CleanUpEvents(checkComboBox);
            }
        }

        private static void CheckComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckComboBox checkComboBox)
            {
                // Back after an unload: every subscription is made again, Loaded included, and the
                // wiring synchronizes itself.
                if (checkComboBox.GetValue(CollectionChangedHandlerProperty) == null && GetSelectedItemsBindingFix(checkComboBox))
                {
                    // Removed first because the call below adds Loaded again; without the removal
                    // each later load would run this handler twice.
                    checkComboBox.Loaded -= CheckComboBox_Loaded;
                    // Old value false and new value true, so the shared code takes its wiring
                    // branch.
                    OnSelectedItemsBindingFixChanged(checkComboBox, new DependencyPropertyChangedEventArgs(SelectedItemsBindingFixProperty, false, true));
                }
                else
                {
                    // Already wired, for example on the first load, so only the selection is
                    // refreshed.
                    SynchronizeSelection(checkComboBox);
                }
            }
        }

        private static void CheckComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckComboBox checkComboBox)
            {
                // This removes every subscription but Loaded, which wires them again when the
                // control comes back.
                CleanUpEvents(checkComboBox);
                // CleanUpEvents has just removed Loaded too, so it is added back by itself; it is
                // the only subscription left while the control is unloaded.
                checkComboBox.Loaded += CheckComboBox_Loaded;
            }
        }

        /// <summary>
        /// Items and SelectedItems stay the same objects when ItemsSource changes, so each handler
        /// is removed and then added again, which leaves exactly one subscription on each. The
        /// final synchronization then hooks the new items' IsSelected.
        /// </summary>
        private static void OnItemsSourceChanged(object sender, EventArgs e)
        {
            if (sender is CheckComboBox checkComboBox)
            {
                // Se d?sabonner de l'ancienne ?num?ration
                if (checkComboBox.GetValue(CollectionChangedHandlerProperty) is NotifyCollectionChangedEventHandler oldHandler)
                {
                    if (checkComboBox.Items is INotifyCollectionChanged coll) 
                        coll.CollectionChanged -= oldHandler;
                }
                
                // S'abonner ? la nouvelle ?num?ration (Items ALWAYS exists)
                if (checkComboBox.GetValue(CollectionChangedHandlerProperty) is NotifyCollectionChangedEventHandler handler)
                {
                    if (checkComboBox.Items is INotifyCollectionChanged newColl) 
                        newColl.CollectionChanged += handler;
                }

                // Se d?sabonner de SelectedItems collection
                if (checkComboBox.GetValue(SelectedItemsChangedHandlerProperty) is NotifyCollectionChangedEventHandler oldSelectedHandler)
                {
                    if (checkComboBox.SelectedItems is INotifyCollectionChanged oldSelectedColl) 
                        oldSelectedColl.CollectionChanged -= oldSelectedHandler;
                }

                // S'abonner ? SelectedItems collection
                if (checkComboBox.GetValue(SelectedItemsChangedHandlerProperty) is NotifyCollectionChangedEventHandler selectedHandler)
                {
                    if (checkComboBox.SelectedItems is INotifyCollectionChanged newSelectedColl) 
                        newSelectedColl.CollectionChanged += selectedHandler;
                }

                SynchronizeSelection(checkComboBox);
            }
        }

        /// <summary>
        /// Undoes the wiring but leaves the public flag unchanged. Clearing the stored handlers is
        /// what lets Loaded tell that wiring is needed again.
        /// </summary>
        private static void CleanUpEvents(CheckComboBox checkComboBox)
        {
            checkComboBox.Loaded -= CheckComboBox_Loaded;
            checkComboBox.Unloaded -= CheckComboBox_Unloaded;

            var itemsSourceProp = DependencyPropertyDescriptor.FromProperty(
                ItemsControl.ItemsSourceProperty, typeof(CheckComboBox));
            itemsSourceProp?.RemoveValueChanged(checkComboBox, OnItemsSourceChanged);

            if (checkComboBox.GetValue(CollectionChangedHandlerProperty) is NotifyCollectionChangedEventHandler handler)
            {
                if (checkComboBox.Items is INotifyCollectionChanged coll) 
                    coll.CollectionChanged -= handler;
                checkComboBox.ClearValue(CollectionChangedHandlerProperty);
            }

            if (checkComboBox.GetValue(SelectedItemsChangedHandlerProperty) is NotifyCollectionChangedEventHandler selectedHandler)
            {
                if (checkComboBox.SelectedItems is INotifyCollectionChanged selectedColl) 
                    selectedColl.CollectionChanged -= selectedHandler;
                checkComboBox.ClearValue(SelectedItemsChangedHandlerProperty);
            }

            if (checkComboBox.GetValue(ItemPropertyChangedHandlerProperty) is EventHandler<PropertyChangedEventArgs> itemHandler)
            {
                // A null ItemsSource is treated as an empty list, so unhooking simply finds no
                // items.
                foreach (var item in checkComboBox.ItemsSource ?? Array.Empty<object>())
                    if (item is INotifyPropertyChanged notifying)
                        PropertyChangedEventManager.RemoveHandler(notifying, itemHandler, "IsSelected");
                checkComboBox.ClearValue(ItemPropertyChangedHandlerProperty);
            }
        }

        /// <summary>
        /// Works in two phases: right away it hooks IsSelected changes on every current item, then
        /// it queues a pass that rebuilds SelectedItems from those flags. Every handler here ends
        /// in this method, and it is public, so it can also be called from outside.
        /// </summary>
        public static void SynchronizeSelection(CheckComboBox checkComboBox)
        {
            // With no ItemsSource it returns before the queued pass, so SelectedItems keeps
            // whatever it held.
            if (checkComboBox == null || checkComboBox.ItemsSource == null)
                return;

            // Each item is followed once, whatever number of passes run.
            if (checkComboBox.GetValue(ItemPropertyChangedHandlerProperty) is EventHandler<PropertyChangedEventArgs> itemHandler)
            {
                foreach (var item in checkComboBox.ItemsSource)
                    if (item is INotifyPropertyChanged notifying)
                    {
                        // Removing and then adding keeps one subscription per item, however many
                        // times this runs. The weak-event manager does not keep the item alive
                        // through this subscription.
                        PropertyChangedEventManager.RemoveHandler(notifying, itemHandler, "IsSelected");
                        PropertyChangedEventManager.AddHandler(notifying, itemHandler, "IsSelected");
                    }
            }

            // Utiliser BeginInvoke au lieu de Invoke pour ?viter les blocages et les probl?mes de contexte de thread
            checkComboBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Makes the SelectedItems handler ignore the Clear and Add calls below.
                    SetIsSynchronizing(checkComboBox, true);

                    var selectedInSource = new List<object>();
                    foreach (var item in checkComboBox.ItemsSource)
                    {
                        if (item != null)
                        {
                            var isSelectedProp = item.GetType().GetProperty("IsSelected");
                            // Only a property of exact type bool counts; an item without one is
                            // never collected, so it is dropped from SelectedItems at the next
                            // rebuild.
                            if (isSelectedProp != null && isSelectedProp.PropertyType == typeof(bool))
                            {
                                if (isSelectedProp.GetValue(item) is bool isSelected && isSelected)
                                {
                                    selectedInSource.Add(item);
                                }
                            }
                        }
                    }
                    
                    // Check if SelectedItems matches selectedInSource
                    bool needsUpdate = false;
                    // Example: flags true on A and B while SelectedItems holds {A}: the counts are
                    // 2 and 1, so a rebuild follows. With {A, C} the counts match, but B is
                    // missing, so the loop below also asks for a rebuild.
                    if (checkComboBox.SelectedItems.Count != selectedInSource.Count)
                    {
                        needsUpdate = true;
                    }
                    else 
                    {
                        foreach (var item in selectedInSource)
                        {
                            if (!checkComboBox.SelectedItems.Contains(item))
                            {
                                needsUpdate = true;
                                break;
                            }
                        }
                    }

                    if (needsUpdate)
                    {
                        // Rebuilt from scratch in ItemsSource order, not patched, so SelectedItems
                        // ends up holding exactly the flagged items.
                        checkComboBox.SelectedItems.Clear();
                        foreach (var item in selectedInSource)
                        {
                            checkComboBox.SelectedItems.Add(item);
                        }
                    }
                }
                catch
                {
                   // Ignore safe synchronization issues
                }
                finally
                {
                   SetIsSynchronizing(checkComboBox, false);
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
