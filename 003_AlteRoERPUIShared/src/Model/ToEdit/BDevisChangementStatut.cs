/*
 * Models a batch status change over several quotes. BDevisChangementsStatutsToEdit wraps an
 * observable collection of BDevisChangementStatut rows. It listens both to the collection and to
 * each row's PropertyChanged, and re-raises AllItemsValid on any change, so a binding such as a
 * confirm button's enabled state re-reads it. Each row is built from a DevisToList. It offers
 * every other status plus a "do nothing" entry, and counts as valid once a listed status and a
 * date are set.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Extensions;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public class BDevisChangementsStatutsToEdit : Accecia.Framework.Net.UI.Core.Model.BObjectWithId
    {
        /// <summary>
        /// Whatever collection is stored here has this object's handlers attached to it and to its
        /// items.
        /// </summary>
        private ObservableCollection<BDevisChangementStatut> _items;
        public ObservableCollection<BDevisChangementStatut> Items
        {
            get => _items;
            set
            {
                // Assigning the same instance is ignored, so handlers are never attached twice to
                // one collection.
                if (_items != value)
                {
                    if (_items != null)
                    {
                        // The handlers are detached from the old collection and its items so they
                        // no longer trigger validation on this form.
                        _items.CollectionChanged -= Items_CollectionChanged;
                        _items.ForEach(o => o.PropertyChanged -= Items_PropertyChanged);
                    }

                    // Old handlers are removed before the swap and new ones added after it, so
                    // events from the old collection stop reaching this object.
                    SetProperty(ref _items, value);

                    if (_items != null)
                    {
                        _items.CollectionChanged += Items_CollectionChanged;
                        _items.ForEach(o => o.PropertyChanged += Items_PropertyChanged);
                    }

                    // Raised explicitly because AllItemsValid depends on which collection is held,
                    // not only on its items.
                    OnPropertyChanged(nameof(AllItemsValid));
                }
            }
        }

        private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove and Replace update item handlers; every other action only raises
            // AllItemsValid again.
            if (e.Action is NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Replace)
            {
                if (e.OldItems != null)
                {
                    // The foreach cast holds because the collection is typed to
                    // BDevisChangementStatut.
                    foreach (BDevisChangementStatut item in e.OldItems)
                    {
                        item.PropertyChanged -= Items_PropertyChanged;
                    }
                }
            }
            if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Replace)
            {
                if (e.NewItems != null)
                {
                    foreach (BDevisChangementStatut item in e.NewItems)
                    {
                        item.PropertyChanged += Items_PropertyChanged;
                    }
                }
            }

            // Raised for every action, including Move and Reset, since membership may have
            // changed.
            OnPropertyChanged(nameof(AllItemsValid));
        }

        /// <summary>
        /// Any property change on any row re-raises AllItemsValid, even one unrelated to validity;
        /// the getter simply recomputes.
        /// </summary>
        private void Items_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AllItemsValid));
        }

        public bool AllItemsValid
        {
            // A null collection is invalid. An empty one is valid, because All returns true when
            // there are no items.
            get => Items != null && Items.All(i => i.IsChangeValid);
        }

        public BDevisChangementsStatutsToEdit()
        {
            // Assigned through the property, not the field, so the collection handler is attached
            // from the start.
            Items = new ObservableCollection<BDevisChangementStatut>();
        }
    }

    public class BDevisChangementStatut : Accecia.Framework.Net.UI.Core.Model.BObjectWithId
    {
        /// <summary>
        /// These three are set once in the constructor and raise no notification.
        /// </summary>
        public string NumeroDevis { get; set; }
        public StatutDevis CurrentStatut { get; set; }
        public DateTime? CurrentStatutDate { get; set; }

        private StatutDevis? _newStatut;
        public StatutDevis? NewStatut
        {
            get => _newStatut;
            set
            {
                SetProperty(ref _newStatut, value);
                // IsChangeValid is raised after every set, even when SetProperty found the value
                // unchanged.
                OnPropertyChanged(nameof(IsChangeValid));
            }
        }

        private DateTime? _newStatutDate;
        public DateTime? NewStatutDate
        {
            get => _newStatutDate;
            set
            {
                SetProperty(ref _newStatutDate, value);
                OnPropertyChanged(nameof(IsChangeValid));
            }
        }

        public bool IsChangeValid
        {
            // The cast is reached only after the null check. StatutDevis.Aucun is always in
            // the list, so "do nothing" counts as a valid choice.
            get => NewStatutDate != null && NewStatut != null && AvailableStatuts?.Select(o => o.Key).Contains((StatutDevis)NewStatut) == true;
        }

        /// <summary>
        /// The setter raises no notification, which is why the constructor raises it by hand at the
        /// end.
        /// </summary>
        public Dictionary<StatutDevis, string> AvailableStatuts { get; set; }

        public BDevisChangementStatut(DevisToList devis)
        {
            Id = devis.Id;
            NumeroDevis = devis.NumeroDevis;
            CurrentStatut = devis.Statut;
            CurrentStatutDate = devis.StatutDate;
            // The date defaults to today while NewStatut stays null, so a new row starts invalid
            // until a status is picked.
            NewStatutDate = DateTime.Today;

            // "Do nothing" is always offered. The switch adds every other status except the
            // current one. For example, a quote that is Envoye gets Brouillon, Perdu and
            // Termine.
            AvailableStatuts = new Dictionary<StatutDevis, string>() { { StatutDevis.Aucun, "(Ne rien faire)" } };
            // ... et on complète en fonction du statut actuel
            switch (CurrentStatut)
            {
                case StatutDevis.Brouillon:
                    AvailableStatuts.Add(StatutDevis.Envoye, StatutDevis.Envoye.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Perdu, StatutDevis.Perdu.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Termine, StatutDevis.Termine.StatutDevis_GetLabel());
                    break;

                case StatutDevis.Envoye:
                    AvailableStatuts.Add(StatutDevis.Brouillon, StatutDevis.Brouillon.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Perdu, StatutDevis.Perdu.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Termine, StatutDevis.Termine.StatutDevis_GetLabel());
                    break;

                case StatutDevis.Perdu:
                    AvailableStatuts.Add(StatutDevis.Brouillon, StatutDevis.Brouillon.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Envoye, StatutDevis.Envoye.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Termine, StatutDevis.Termine.StatutDevis_GetLabel());
                    break;

                case StatutDevis.Termine:
                    AvailableStatuts.Add(StatutDevis.Brouillon, StatutDevis.Brouillon.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Envoye, StatutDevis.Envoye.StatutDevis_GetLabel());
                    AvailableStatuts.Add(StatutDevis.Perdu, StatutDevis.Perdu.StatutDevis_GetLabel());
                    break;
            }

            // Notifies bindings of the finished dictionary, since filling it through Add raised
            // nothing.
            OnPropertyChanged(nameof(AvailableStatuts));
        }
    }
}
