/*
 * Drives a WPF planning screen that shows interventions on a grid of Monday-to-Sunday weeks beside
 * a list of unplanned ones. LoadDataAsync fetches unplanned and planned items into one in-memory
 * list. RefreshPlanning then filters that list by technician and search text and sorts it into
 * weeks, without calling the server again. The date range follows a month or week mode, and date
 * changes reload data; two flags control when those reloads may run. As drag-drop handler it
 * plans, unplans and assigns technicians, and after each save it broadcasts a change message and
 * reloads.
 */
using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Model.ToPlan;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class InterventionPlanningViewModel : ERPViewModelBase,
                            IDropTarget, IDragSource
    {
        #region CONSTANTS

        /// <summary>
        /// The constructor copies these into Title, Subtitle and IconKey, and TabTitle and
        /// TabIconKey read them; ViewSubTitle is just another name for ViewSubtitle.
        /// </summary>
        public static readonly string ViewTitle = "Planification";
        public static readonly string ViewSubtitle = "Planification visuelle des interventions";
        public static readonly string ViewSubTitle = ViewSubtitle;
        public static readonly string ViewIcon = "CalendarClock";

        #endregion CONSTANTS

        #region FIELDS 

        #endregion FIELDS

        #region CONSTRUCTORS

        /// <summary>
        /// The service answers every search, read and save in this class, and the account store
        /// supplies the company id put on both search requests.
        /// </summary>
        private readonly IERPService _service;
        private readonly ERPAccountStore _accountStore;
        private readonly IAppLogger<InterventionPlanningViewModel> _logger;

        /// <summary>
        /// Dependencies come from the DI container. The constructor only stores them, sets the
        /// header texts and seeds the date range; nothing is loaded until InitializeAsync runs.
        /// </summary>
        public InterventionPlanningViewModel(IAppLogger<InterventionPlanningViewModel> logger,
                                     ErpUIService uiService,
                                     IERPService service,
                                     ERPAccountStore accountStore) : base(logger, uiService)
        {
            _service = service;
            _accountStore = accountStore;
            _logger = logger;

            Title = ViewTitle;
            Subtitle = ViewSubtitle;
            IconKey = ViewIcon;

            // Runs while _isInitialized is still false, so the two date writes inside it reach the
            // change handlers but return early there instead of starting loads.
            InitializeCalendarOptions();
        }

        #endregion CONSTRUCTORS

        #region INIT

        private void InitializeCalendarOptions()
        {
            // Seeds the range with the current month: the 1st of today's month, and an end date
            // from the EndOfMonth extension applied to that start.
            DateTime today = DateTime.Today;
            FilterStartDate = new DateTime(today.Year, today.Month, 1);
            FilterEndDate = FilterStartDate.EndOfMonth();
        }

        /// <summary>
        /// Lifecycle hook from the base view model; date edits can start reloads only after this
        /// has run.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Set before the first load so that from here on every change to FilterStartDate or
            // FilterEndDate passes the guard in its change handler and reloads data.
            _isInitialized = true;
            await LoadDataCommand.ExecuteAsync(null);
        }
        #endregion INIT

        #region BIND

        /// <summary>
        /// Requests unplanned jobs with no date bounds and planned jobs limited to the grid's whole
        /// weeks, from the Monday on or before the start to the Sunday on or after the end, and
        /// runs the two requests in parallel. Nothing is replaced unless both succeed,
        /// which keeps the previous data on a partial failure.
        /// </summary>
        [RelayCommand]
        private async Task LoadDataAsync()
        {
            try
            {
                // IsBusy stays true until the finally block, whether both searches succeed, one
                // fails or an exception is thrown.
                IsBusy = true;
                Status = "Chargement des interventions...";

                // Stock request: active, not-yet-planned items of the current company with no date
                // bounds, so the stock list shows every unplanned item whichever period is on
                // screen.
                InterventionToPlanSearchRequest requestShared = new()
                {
                    CompanyId = _accountStore.CurrentCompanyId,
                    IsActive = true,
                    IsPlaned = false
                };
                // Example: a 31-day month starting on a Wednesday and ending on a Friday gives a
                // StartDate two days before the 1st and an EndDate on the Sunday two days after
                // the 31st, the same span RefreshPlanning draws.
                InterventionToPlanSearchRequest requestPlanned = new()
                {
                    CompanyId = _accountStore.CurrentCompanyId,
                    IsActive = true,
                    IsPlaned = true,
                    StartDate = GetMonday(FilterStartDate),
                    EndDate = GetMonday(FilterEndDate).AddDays(6)
                };

                // Both calls are started before anything is awaited, so the two searches run at
                // the same time.
                Task<ApiResult<BInterventionToPlanSearchResponse>> unplannedTask = _service.InterventionsToPlan_Search(requestShared);
                Task<ApiResult<BInterventionToPlanSearchResponse>> plannedTask = _service.InterventionsToPlan_Search(requestPlanned);

                await Task.WhenAll(unplannedTask, plannedTask);

                // Reading Result does not block here because WhenAll has completed both tasks; if
                // either had faulted, the await above would already have thrown into the catch
                // block.
                var result1 = unplannedTask.Result;
                var result2 = plannedTask.Result;

                // Only when both searches succeed is the stored list replaced; otherwise
                // _allInterventions and the grid keep the data of the previous load.
                if (result1.IsSuccess && result2.IsSuccess)
                {
                    // A successful result with null Data or null Items adds nothing, so an empty
                    // answer gives an empty grid rather than an error.
                    List<BInterventionToPlan> combinedInterventions = [];

                    if (result1.Data?.Items != null)
                    {
                        combinedInterventions.AddRange(result1.Data.Items);
                    }

                    if (result2.Data?.Items != null)
                    {
                        combinedInterventions.AddRange(result2.Data.Items);
                    }

                    // _allInterventions holds the whole unfiltered load; the technician and search
                    // filters are applied later to this list, so changing them needs no server
                    // call.
                    _allInterventions = combinedInterventions;

                    // Builds the technician list from the users assigned to loaded items. A user
                    // on several items appears once, keeping the first occurrence by Id, and the
                    // list is sorted by FullName; technicians with no loaded item are not offered.
                    var users = _allInterventions
                        .Where(i => i.SelectedUsers != null)
                        .SelectMany(i => i.SelectedUsers!)
                        .GroupBy(u => u.Id)
                        .Select(g => g.First())
                        .OrderBy(u => u.FullName)
                        .ToList();

                    // The selection is captured by Id before AvailableUsers is replaced, because
                    // the old object belongs to the previous list and is matched by Id, not by
                    // reference.
                    var savedSelectedUserId = SelectedUser?.Id;

                    AvailableUsers = new ObservableCollection<InterventionUserToList>(users);

                    if (savedSelectedUserId.HasValue)
                    {
                        // If the technician no longer appears in the loaded items, FirstOrDefault
                        // yields null and the filter falls back to everyone. When the value
                        // changes, OnSelectedUserChanged also refreshes the grid before the
                        // explicit refresh below.
                        SelectedUser = AvailableUsers.FirstOrDefault(u => u.Id == savedSelectedUserId.Value);
                    }
                    else
                    {
                        SelectedUser = null;
                    }

                    // Rebuilds the stock list and week buckets from the new data with the current
                    // filters; it does nothing if the date range is unset or inverted.
                    RefreshPlanning();
                }
                else
                {
                    // The unplanned search's message is used first when both fail; if neither
                    // result has a message, the generic French text is shown.
                    Status = result1.ErrorMessage  ?? result2.ErrorMessage ?? "Une erreur est survenue lors du chargement des données.";
                    NotifyError(Status);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either search land here, and the previous data stays in place,
                // as it does on an unsuccessful result.
                _logger.Error(ex, "Erreur dans LoadDataAsync");
                NotifyError("Erreur lors du chargement des interventions.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion BIND

        #region PLANNING LOGIC

        /// <summary>
        /// Rebuilds UnplannedInterventions and PlannedWeeks from _allInterventions alone; it runs
        /// after each load and whenever the technician or search filter changes. Both collections
        /// are replaced as a whole, so bindings receive a new collection each time.
        /// </summary>
        private void RefreshPlanning()
        {
            // A default date means the range was never set, and a start after the end can happen
            // in month mode, where changing the start does not move the end. In either case the
            // old grid stays on screen.
            if (FilterStartDate == default || FilterEndDate == default || FilterStartDate > FilterEndDate)
                return;

            DateOnly startDateOnly = DateOnly.FromDateTime(FilterStartDate);
            DateOnly endDateOnly = DateOnly.FromDateTime(FilterEndDate);

            // Steps back day by day to the Monday on or before the start, matching the StartDate
            // that GetMonday put on the planned search.
            DateOnly cursor = startDateOnly;
            while (cursor.DayOfWeek != DayOfWeek.Monday)
            {
                cursor = cursor.AddDays(-1);
            }

            List<CalendarWeek> weeks = [];

            // Adds one week per Monday up to the end date, so the last week may run past it.
            // Example: a 31-day month starting on a Wednesday gives Mondays two days before the
            // 1st and on the 6th, 13th, 20th and 27th; the next would be the 34th, past the 31st,
            // so five weeks are built.
            for (DateOnly currentMonday = cursor; currentMonday <= endDateOnly; currentMonday = currentMonday.AddDays(7))
            {
                weeks.Add(new CalendarWeek(currentMonday, currentMonday.AddDays(6)));
            }

            // The filters are composed lazily and evaluated once, by the ToList call below.
            var filteredInterventions = _allInterventions.AsEnumerable();

            // Keeps only items whose assignee list contains the selected technician's Id; items
            // with no assignees are dropped while a technician is selected.
            if (SelectedUser != null)
            {
                filteredInterventions = filteredInterventions.Where(
                    i => i.SelectedUsers != null && i.SelectedUsers.Any(u => u.Id == SelectedUser.Id));
            }

            // Text made only of whitespace counts as no search. Otherwise an item stays if the
            // term occurs, ignoring case, in the deal caption, the main customer name, the
            // observations or the A_Faire text; null fields never match.
            if (!string.IsNullOrWhiteSpace(SearchTerm))
            {
                filteredInterventions = filteredInterventions.Where(i =>
                    (i.Deal?.Caption?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (i.Deal?.MainCustomerName?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (i.Observations?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (i.A_Faire?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false));
            }

            // Evaluated once, so the stock list and every week bucket below filter the same
            // snapshot instead of rerunning the search predicates for each week.
            var finalFiltered = filteredInterventions.ToList();

            // The stock holds filtered items with no planned start date, highest Id first. Any
            // loaded item without a start lands here, not only items from the unplanned search.
            UnplannedInterventions = new ObservableCollection<BInterventionToPlan>(
                finalFiltered.Where(i => !i.Date_Planifiee_Debut.HasValue).OrderByDescending(i => i.Id));

            // An item lands in a week when it has both planned dates and its span overlaps the
            // week: start on or before the week's Sunday, end on or after its Monday. An item
            // running from one Friday to the next Monday therefore appears in both weeks. An item
            // with a start but no end appears in no week, and not in the stock either. Each bucket
            // is sorted by planned start.
            var plannedWeeks = weeks.Select(week => new PlannedWeekViewModel(
                week,
                [.. finalFiltered.Where(i =>
                    i.Date_Planifiee_Debut.HasValue && i.Date_Planifiee_Fin.HasValue &&
                    i.Date_Planifiee_Debut.Value <= week.EndDate &&
                    i.Date_Planifiee_Fin.Value >= week.StartDate)
                .OrderBy(i => i.Date_Planifiee_Debut)]
            )).ToList();

            PlannedWeeks = new ObservableCollection<PlannedWeekViewModel>(plannedWeeks);
        }

        /// <summary>
        /// Returns midnight of the Monday on or before the given date, used to line the search
        /// range and week mode up with the grid's weeks. Example: a Wednesday gives (7 + 3 - 1) % 7
        /// = 2, two days back; a Sunday gives (7 + 0 - 1) % 7 = 6, six days back; a Monday gives 0.
        /// </summary>
        private DateTime GetMonday(DateTime date)
        {
            // DayOfWeek.Monday = 1, ..., DayOfWeek.Sunday = 0
            int diff = (7 + ((int)date.DayOfWeek - 1)) % 7;
            // Date drops any time of day, so the result compares equal to the midnight dates that
            // the week-mode checks in the change handlers compare against.
            return date.AddDays(-1 * diff).Date;
        }

        #endregion PLANNING LOGIC

        #region PROPERTIES

        #endregion PROPERTIES

        #region OTHERS

        /// <summary>
        /// False until InitializeAsync runs; while it is false, the date change handlers skip all
        /// snapping and loading.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// True only while SetFilterDates writes both dates, so the two change handlers ignore
        /// those writes and SetFilterDates starts a single load itself.
        /// </summary>
        private bool _isAdjustingDates;
        /// <summary>
        /// Generated observable properties for the visible range; their generated setters call
        /// OnFilterStartDateChanged and OnFilterEndDateChanged below when the value changes.
        /// </summary>
        [ObservableProperty]
        private DateTime _filterStartDate;
        [ObservableProperty]
        private DateTime _filterEndDate;
        #endregion OTHERS

        #region TAB

        public string TabTitle => ViewTitle;

        public string TabIconKey => ViewIcon;

        #endregion TAB

        #region Properties

        /// <summary>
        /// Header text derived from SelectedViewMode; OnSelectedViewModeChanged raises its change
        /// notification, since nothing else does.
        /// </summary>
        public string CurrentViewTitle => IsMonthView ? "Vue Mensuelle des Interventions par Semaine" : "Vue Hebdomadaire des Interventions";

        /// <summary>
        /// Boolean views of SelectedViewMode for binding. Writing true selects that mode and
        /// writing false changes nothing, so unchecking one option never leaves the mode empty; the
        /// other option's true write decides the mode.
        /// </summary>
        public bool IsMonthView
        {
            get => SelectedViewMode == "Month";
            set
            {
                if (value)
                    SelectedViewMode = "Month";
            }
        }

        public bool IsWeekView
        {
            get => SelectedViewMode == "Week";
            set
            {
                if (value)
                    SelectedViewMode = "Week";
            }
        }

        /// <summary>
        /// Raised from OnDragDropStatusChanged, because the generated DragDropStatus setter only
        /// notifies its own name.
        /// </summary>
        public bool HasDragDropStatus => !string.IsNullOrWhiteSpace(DragDropStatus);

        [ObservableProperty]
        private ObservableCollection<BInterventionToPlan> _unplannedInterventions = [];

        [ObservableProperty]
        private ObservableCollection<PlannedWeekViewModel> _plannedWeeks = [];

        /// <summary>
        /// Holds "Month" or "Week". Any other string makes both IsMonthView and IsWeekView false,
        /// and OnSelectedViewModeChanged handles it as month mode.
        /// </summary>
        [ObservableProperty]
        private string _selectedViewMode = "Month";

        [ObservableProperty]
        private string _searchTerm = string.Empty;

        [ObservableProperty]
        private string _dragDropStatus = string.Empty;

        [ObservableProperty]
        private ObservableCollection<InterventionUserToList> _availableUsers = [];

        [ObservableProperty]
        private InterventionUserToList? _selectedUser;

        /// <summary>
        /// Unfiltered result of the last successful load; it starts empty so RefreshPlanning can
        /// run before any load.
        /// </summary>
        private List<BInterventionToPlan> _allInterventions = [];

        /// <summary>
        /// In week mode, a picked start date is snapped to the Monday-to-Sunday week containing it,
        /// and SetFilterDates writes both dates and reloads. Example: picking a Thursday sets the
        /// start to the Monday three days earlier and the end to the following Sunday. When the
        /// dates already match that week, or in month mode, the handler reloads directly, and month
        /// mode leaves the end date alone.
        /// </summary>
        partial void OnFilterStartDateChanged(DateTime value)
        {
            if (!_isInitialized || _isAdjustingDates)
                return;

            if (IsWeekView)
            {
                DateTime monday = GetMonday(value);
                DateTime sunday = monday.AddDays(6);
                if (FilterStartDate != monday || FilterEndDate != sunday)
                {
                    SetFilterDates(monday, sunday);
                    return;
                }
            }

            // Fire-and-forget: the handler returns at once, and the load reports its own errors
            // through its catch block.
            _ = LoadDataCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Mirrors the start handler, but takes the week from the new end date, so in week mode
        /// picking an end date moves the whole range, start included, to that date's week.
        /// </summary>
        partial void OnFilterEndDateChanged(DateTime value)
        {
            if (!_isInitialized || _isAdjustingDates)
                return;

            if (IsWeekView)
            {
                DateTime end = value;
                DateTime monday = GetMonday(end);
                DateTime sunday = monday.AddDays(6);
                if (FilterStartDate != monday || FilterEndDate != sunday)
                {
                    SetFilterDates(monday, sunday);
                    return;
                }
            }

            _ = LoadDataCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Raises notifications for the three derived properties, then resizes the range around the
        /// current start date. Week mode takes the week containing it, and month mode takes the
        /// month containing it.
        /// </summary>
        partial void OnSelectedViewModeChanged(string value)
        {
            OnPropertyChanged(nameof(IsMonthView));
            OnPropertyChanged(nameof(IsWeekView));
            OnPropertyChanged(nameof(CurrentViewTitle));

            if (value == "Week")
            {
                DateTime monday = GetMonday(FilterStartDate);
                SetFilterDates(monday, monday.AddDays(6));
            }
            else
            {
                // Month mode starts on the 1st of the start date's month. After week mode, the
                // month shown is the one holding that week's Monday, which can be the previous
                // month.
                DateTime start = new(FilterStartDate.Year, FilterStartDate.Month, 1);
                SetFilterDates(start, start.EndOfMonth());
            }
        }

        /// <summary>
        /// Search and technician changes only re-filter the loaded list; they never call the
        /// service.
        /// </summary>
        partial void OnSearchTermChanged(string value)
        {
            RefreshPlanning();
        }

        partial void OnDragDropStatusChanged(string value)
        {
            OnPropertyChanged(nameof(HasDragDropStatus));
        }

        /// <summary>
        /// Also runs when LoadDataAsync restores the selection after a reload, on top of that
        /// method's own refresh.
        /// </summary>
        partial void OnSelectedUserChanged(InterventionUserToList? value)
        {
            RefreshPlanning();
        }

        /// <summary>
        /// Sets both ends of the range as one step and loads once. When both already hold the
        /// requested values, no change handler fires and no load is needed, so the grid is only
        /// rebuilt from the loaded data, for example when a mode switch lands on the same range.
        /// </summary>
        private void SetFilterDates(DateTime start, DateTime end)
        {
            if (FilterStartDate == start && FilterEndDate == end)
            {
                RefreshPlanning();
                return;
            }

            // With the flag set, both change handlers return at once. Without it, the first write
            // would already reload, and in week mode snap, against the old value of the other end.
            // The finally block clears the flag even if a handler throws.
            _isAdjustingDates = true;
            try
            {
                FilterStartDate = start;
                FilterEndDate = end;
            }
            finally
            {
                _isAdjustingDates = false;
            }
            // The single load for the new range, started without awaiting.
            _ = LoadDataCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Opens the general intervention editor on a new, active item whose planned start is
        /// today. ActivatorUtilities gets the item as an extra constructor argument and takes the
        /// rest from the app's service provider. The callback given to OpenWindow sends the change
        /// through WeakReferenceMessenger to any listeners, then reloads this grid.
        /// </summary>
        [RelayCommand]
        private void PlanNew()
        {
            BInterventionToEdit itemToEdit = new()
            {
                Date_Planifiee_Debut = DateOnly.FromDateTime(DateTime.Now.Date),
                IsActive = true
            };

            InterventionEditViewModel editViewModel = ActivatorUtilities.CreateInstance<InterventionEditViewModel>(
                App.CurrentApp.Services, itemToEdit);

            UI.OpenWindow<InterventionEditView, object>(editViewModel, null, false,
                async () =>
                {
                    WeakReferenceMessenger.Default.Send(new Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToEdit>());
                    await LoadDataCommand.ExecuteAsync(null);
                });
        }

        /// <summary>
        /// Opens the planning editor on the clicked item itself, passing false as the editor's
        /// second argument. A null parameter from the command binding is ignored.
        /// </summary>
        [RelayCommand]
        private void EditIntervention(BInterventionToPlan intervention)
        {
            if (intervention != null)
            {
                InterventionToPlanEditViewModel editViewModel = ActivatorUtilities.CreateInstance<InterventionToPlanEditViewModel>(
                    App.CurrentApp.Services, intervention, false);

                UI.OpenWindow<InterventionToPlanEditView, object>(editViewModel, null, false,
                    async () =>
                    {
                        WeakReferenceMessenger.Default.Send(new Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToPlan>());
                        await LoadDataCommand.ExecuteAsync(null);
                    });
            }
        }

        #endregion Properties

        #region DRAG_DROP INTERFACE IMPLEMENTATION

        /// <summary>
        /// Finds the day cell under the pointer. It tries, in order, the library's target item, the
        /// Tag of the visual target item, the elements under the drop position, and finally the
        /// ancestors of the visual target. Day cells are recognized by a PlannedDayViewModel in
        /// their Tag, not their DataContext. Returns null when nothing matches.
        /// </summary>
        private PlannedDayViewModel? FindTargetDay(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is PlannedDayViewModel day) return day;

            if (dropInfo.VisualTargetItem is FrameworkElement targetFrame && targetFrame.Tag is PlannedDayViewModel taggedDay)
            {
                return taggedDay;
            }

            if (dropInfo.VisualTarget is UIElement uie)
            {
                // Hit-tests at the drop position, relative to the visual target, so the innermost
                // element under the pointer is tried first and the walk moves outward.
                if (uie.InputHitTest(dropInfo.DropPosition) is DependencyObject mouseObject)
                {
                    DependencyObject? current = mouseObject;
                    while (current != null)
                    {
                        if (current is FrameworkElement fe && fe.Tag is PlannedDayViewModel taggedFromMouse)
                        {
                            return taggedFromMouse;
                        }
                        // Falls back to the logical parent when an element has no visual parent,
                        // so the walk up the tree does not stop early.
                        current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
                    }
                }
            }

            // Last resort when the hit test finds nothing: walks the visual ancestors of the drop
            // target itself.
            DependencyObject? visual = dropInfo.VisualTarget;
            while (visual != null)
            {
                if (visual is FrameworkElement fe && fe.Tag is PlannedDayViewModel found)
                {
                    return found;
                }
                visual = VisualTreeHelper.GetParent(visual);
            }
            return null;
        }

        /// <summary>
        /// Same four-step search as FindTargetDay, but a week is recognized by its DataContext.
        /// Callers try for a day first, so a week counts only when no day cell is found.
        /// </summary>
        private PlannedWeekViewModel? FindTargetWeek(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is PlannedWeekViewModel week) return week;
            if (dropInfo.VisualTargetItem is FrameworkElement targetFrame && targetFrame.DataContext is PlannedWeekViewModel taggedWeek)
            {
                return taggedWeek;
            }
            if (dropInfo.VisualTarget is UIElement uie)
            {
                if (uie.InputHitTest(dropInfo.DropPosition) is DependencyObject mouseObject)
                {
                    DependencyObject? current = mouseObject;
                    while (current != null)
                    {
                        if (current is FrameworkElement fe && fe.DataContext is PlannedWeekViewModel taggedFromMouse)
                        {
                            return taggedFromMouse;
                        }
                        current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
                    }
                }
            }

            DependencyObject? visual = dropInfo.VisualTarget;
            while (visual != null)
            {
                if (visual is FrameworkElement fe && fe.DataContext is PlannedWeekViewModel found)
                {
                    return found;
                }
                visual = VisualTreeHelper.GetParent(visual);
            }
            return null;
        }

        /// <summary>
        /// The same search again for a planned intervention card, recognized by its DataContext; it
        /// is used for technician drops.
        /// </summary>
        private PlannedInterventionViewModel? FindTargetIntervention(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is PlannedInterventionViewModel intervention) return intervention;

            if (dropInfo.VisualTargetItem is FrameworkElement targetFrame && targetFrame.DataContext is PlannedInterventionViewModel targetIntervention)
            {
                return targetIntervention;
            }

            if (dropInfo.VisualTarget is UIElement uie)
            {
                if (uie.InputHitTest(dropInfo.DropPosition) is DependencyObject mouseObject)
                {
                    DependencyObject? current = mouseObject;
                    while (current != null)
                    {
                        if (current is FrameworkElement fe && fe.DataContext is PlannedInterventionViewModel plannedInterventionViewModel)
                        {
                            return plannedInterventionViewModel;
                        }
                        current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
                    }
                }
            }

            DependencyObject? visual = dropInfo.VisualTarget;
            while (visual != null)
            {
                if (visual is FrameworkElement fe && fe.DataContext is PlannedInterventionViewModel found)
                {
                    return found;
                }
                visual = VisualTreeHelper.GetParent(visual);
            }
            return null;
        }

        /// <summary>
        /// Builds the French status line shown during a drag. For an intervention, the suffix
        /// names, in this priority, the target day, the target week, unplanning or a hint. For a
        /// technician, it says whether the target card already has that user. Any other data leaves
        /// the status unchanged, and a null dropInfo, as from StartDrag, gives only the hint.
        /// </summary>
        private void UpdateDragStatus(object dragData, IDropInfo? dropInfo)
        {
            if (dragData is BInterventionToPlan draggedIntervention)
            {
                string status = $"Glissement de l'intervention pour {draggedIntervention.Deal?.MainCustomerName ?? "Client inconnu"}";

                if (dropInfo != null)
                {
                    if (FindTargetDay(dropInfo) is PlannedDayViewModel day)
                    {
                        status += $" ➜ Planifier le {day.Date:dd/MM/yyyy} ({day.ParentWeek.Week.Label})";
                    }
                    else if (FindTargetWeek(dropInfo) is PlannedWeekViewModel week)
                    {
                        status += $" ➜ Planifier sur la {week.Week.Label}";
                    }
                    else
                    {
                        object? visualData = (dropInfo.VisualTarget as FrameworkElement)?.DataContext;
                        // Unplanning is announced over the stock collection or over an element
                        // whose DataContext is this view model. These are the same two tests Drop
                        // uses, so the text matches what releasing here would do.
                        if (dropInfo.TargetCollection == UnplannedInterventions || visualData == this)
                        {
                            status += " ➜ Déplanifier (Retour au stock)";
                        }
                        else
                        {
                            status += " ➜ Déposer sur un jour ou une semaine pour planifier";
                        }
                    }
                }
                else
                {
                    status += " ➜ Déposer sur un jour ou une semaine pour planifier";
                }
                DragDropStatus = status;
            }
            else if (dragData is InterventionUserToList draggedUser)
            {
                string status = $"Affectation du technicien {draggedUser.FullName}";

                if (dropInfo != null)
                {
                    if (FindTargetIntervention(dropInfo) is PlannedInterventionViewModel targetIntervention)
                    {
                        // Only the users already on the card are checked, and the comparison is by
                        // user Id.
                        if (targetIntervention.Intervention.SelectedUsers?.Any(u => u.Id == draggedUser.Id) == true)
                        {
                            status += $" ➜ Déjà assigné à l'intervention de {targetIntervention.Deal?.MainCustomerName ?? "Client inconnu"}";
                        }
                        else
                        {
                            status += $" ➜ Assigner à l'intervention de {targetIntervention.Deal?.MainCustomerName ?? "Client inconnu"}";
                        }
                    }
                    else
                    {
                        status += " ➜ Déposer sur une intervention planifiée pour l'assigner";
                    }
                }
                else
                {
                    status += " ➜ Déposer sur une intervention planifiée pour l'assigner";
                }

                DragDropStatus = status;
            }
        }


        /// <summary>
        /// Called repeatedly while dragging over this target. Interventions with a
        /// Date_Intervention are refused; any other intervention gets a move effect with an insert
        /// adorner wherever the pointer is, and Drop decides later what the position means. A
        /// technician gets a copy effect only over a card that does not list that user yet, and is
        /// refused anywhere else. Other data leaves the effects untouched.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is BInterventionToPlan intervention)
            {
                // Refused here as well as in CanStartDrag, with a status line giving the reason.
                if (intervention.Date_Intervention != null)
                {
                    dropInfo.Effects = DragDropEffects.None;
                    DragDropStatus = "Impossible : Cette intervention est déjà réalisée.";
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    UpdateDragStatus(intervention, dropInfo);
                }
            }
            else if (dropInfo.Data is InterventionUserToList user)
            {
                PlannedInterventionViewModel? targetIntervention = FindTargetIntervention(dropInfo);
                if (targetIntervention != null)
                {
                    // Check if user already in list
                    var existingUsers = targetIntervention.Intervention.SelectedUsers;
                    if (existingUsers == null || !existingUsers.Any(u => u.Id == user.Id))
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                        UpdateDragStatus(user, dropInfo);
                        return;
                    }
                }

                dropInfo.Effects = DragDropEffects.None;
                UpdateDragStatus(user, dropInfo);
            }
        }

        /// <summary>
        /// Applies a drop. A technician dropped on a planned card is added to that intervention and
        /// saved at once. An intervention dropped on a day or week opens the planning editor
        /// prefilled with those dates and leaves the save to the editor. An intervention dropped on
        /// the stock list has its planned dates cleared and saved. Drops elsewhere, items without
        /// an Id and other data do nothing.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            // Cleared first so the drag text does not stay on screen while the save or the editor
            // runs.
            DragDropStatus = string.Empty;
            // 1. Drag and drop d'un TECHNICIEN (InterventionUserToList) sur un INTERVENTION
            if (dropInfo.Data is InterventionUserToList technician)
            {
                if (FindTargetIntervention(dropInfo) is PlannedInterventionViewModel plannedIntervention)
                {
                    BInterventionToPlan clickedIntervention = plannedIntervention.Intervention;
                    // The fetch below needs the Id, so a drop onto an item without one is ignored.
                    if (clickedIntervention.Id != null)
                    {
                        IsBusy = true;
                        try
                        {
                            // Dispatcher.Invoke with an async lambda returns the lambda's task,
                            // which is discarded. The lambda runs on the UI thread up to its first
                            // await, and Drop returns while the fetch and save continue. Errors
                            // inside the lambda are caught by its own try block, and its finally
                            // clears IsBusy; the outer catch only covers Invoke itself.
                            _ = App.CurrentApp.Dispatcher.Invoke(async () => 
                            {
                                try
                                {
                                    // Works on a fresh server copy rather than the grid item, so
                                    // the save sends the server's current fields plus the added
                                    // technician.
                                    var result = await _service.InterventionToPlan_GetForEditAsync(clickedIntervention.Id.Value);
                                    if (result.IsSuccess && result.Data != null)
                                    {
                                        var itemToEdit = result.Data;
                                        
                                        if (itemToEdit.SelectedUsers == null)
                                        {
                                            itemToEdit.SelectedUsers = new List<InterventionUserToList>();
                                        }

                                        // If the technician is already assigned, nothing is saved
                                        // and no message is shown; the finally block still clears
                                        // IsBusy.
                                        if (!itemToEdit.SelectedUsers.Any(u => u.Id == technician.Id))
                                        {
                                            itemToEdit.SelectedUsers.Add(technician);
                                            var editResult = await _service.InterventionToPlan_EditAsync(itemToEdit);
                                            if (editResult.IsSuccess)
                                            {
                                                NotifyInfo($"Technicien {technician.FullName} affecté à l'intervention !");
                                                WeakReferenceMessenger.Default.Send(new Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToPlan>());
                                                // The reload refreshes AvailableUsers and the cards,
                                                // and the message is sent first for any other
                                                // listeners.
                                                await LoadDataCommand.ExecuteAsync(null);
                                            }
                                            else
                                            {
                                                HandleApiResult(editResult);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HandleApiResult(result);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "Erreur lors du drag-drop d'affectation d'un technicien");
                                    NotifyError("Impossible d'affecter le technicien à l'intervention.");
                                }
                                finally
                                {
                                    IsBusy = false;
                                }
                            });
                        }
                        catch
                        {
                            IsBusy = false;
                        }
                    }
                }
                return;
            }

            // 2. Drag and drop d'une INTERVENTION (BInterventionToPlan)
            if (dropInfo.Data is BInterventionToPlan draggedIntervention)
            {
                if (draggedIntervention.Id != null)
                {
                    // A day target wins, and its ParentWeek stands in as the week. A week is
                    // searched for directly only when no day is found.
                    PlannedDayViewModel? day = FindTargetDay(dropInfo);
                    PlannedWeekViewModel? targetWeek = null;

                    if (day != null)
                    {
                        targetWeek = day.ParentWeek;
                    }
                    else
                    {
                        targetWeek = FindTargetWeek(dropInfo);
                    }

                    if (day != null || targetWeek != null)
                    {
                        // Builds a new object with only these fields copied, so the new dates go
                        // to the editor while the dragged grid item keeps its old dates until the
                        // next reload. Fields not listed here keep their defaults on the object
                        // handed to the editor.
                        var itemToEdit = new BInterventionToPlan
                        {
                            Id = draggedIntervention.Id,
                            Deal = draggedIntervention.Deal,
                            SelectedUsers = draggedIntervention.SelectedUsers,
                            A_Faire = draggedIntervention.A_Faire,
                            Observations = draggedIntervention.Observations,
                            IsActive = draggedIntervention.IsActive
                        };

                        // A day drop plans a single day, with start and end both on that date; a
                        // week drop spans the week's Monday to Sunday.
                        if (day != null)
                        {
                            itemToEdit.Date_Planifiee_Debut = day.Date;
                            itemToEdit.Date_Planifiee_Fin = day.Date;
                        }
                        else if (targetWeek != null)
                        {
                            itemToEdit.Date_Planifiee_Debut = targetWeek.Week.StartDate;
                            itemToEdit.Date_Planifiee_Fin = targetWeek.Week.EndDate;
                        }

                        // Opens the editor window through the dispatcher on the UI thread. The
                        // editor does the saving, and its callback broadcasts the change and
                        // reloads.
                        App.CurrentApp.Dispatcher.Invoke(() =>
                        {
                            InterventionToPlanEditViewModel editViewModel = ActivatorUtilities.CreateInstance<InterventionToPlanEditViewModel>(
                                App.CurrentApp.Services, itemToEdit, false);

                            UI.OpenWindow<InterventionToPlanEditView, object>(editViewModel, null, false,
                                async () =>
                                {
                                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BInterventionToPlan>());
                                    await LoadDataCommand.ExecuteAsync(null);
                                });
                        });
                        return;
                    }
                    else
                    {
                        // Neither a day nor a week: the drop counts as unplanning only over the
                        // stock collection or an element whose DataContext is this view model, the
                        // same tests UpdateDragStatus uses. Any other spot does nothing.
                        object? visualData = (dropInfo.VisualTarget as FrameworkElement)?.DataContext;
                        if (dropInfo.TargetCollection == UnplannedInterventions || visualData == this)
                        {
                            IsBusy = true;
                            try
                            {
                                _ = App.CurrentApp.Dispatcher.Invoke(async () =>
                                {
                                    try
                                    {
                                        // Fetches the server copy and clears both planned dates on
                                        // it, so after the reload the item falls into the stock
                                        // list, which holds items with no planned start.
                                        var result = await _service.InterventionToPlan_GetForEditAsync(draggedIntervention.Id.Value);
                                        if (result.IsSuccess && result.Data != null)
                                        {
                                            var itemToUnplan = result.Data;
                                            itemToUnplan.Date_Planifiee_Debut = null;
                                            itemToUnplan.Date_Planifiee_Fin = null;

                                            var editResult = await _service.InterventionToPlan_EditAsync(itemToUnplan);
                                            if (editResult.IsSuccess)
                                            {
                                                NotifyInfo("Intervention déplanifiée !");
                                                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BInterventionToPlan>());
                                                await LoadDataCommand.ExecuteAsync(null);
                                            }
                                            else
                                            {
                                                HandleApiResult(editResult);
                                            }
                                        }
                                        else
                                        {
                                            HandleApiResult(result);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.Error(ex, "Erreur lors du drag-drop de déplanification");
                                        NotifyError("Impossible de déplanifier l'intervention.");
                                    }
                                    finally
                                    {
                                        IsBusy = false;
                                    }
                                });
                            }
                            catch
                            {
                                IsBusy = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Items with a Date_Intervention cannot be dragged at all; everything else, technicians
        /// included, may start a drag.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.Data is BInterventionToPlan intervention)
            {
                return intervention.Date_Intervention == null;
            }
            return true;
        }

        /// <summary>
        /// With more than one selected item, the drag data is a List&lt;object&gt;; with one item,
        /// it is the item itself. Effects allow every operation, and DragOver narrows them for each
        /// target.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            var selectedItems = dragInfo.SourceItems.Cast<object>().ToList();
            if (selectedItems.Count > 1)
            {
                dragInfo.Data = selectedItems;
            }
            else
            {
                dragInfo.Data = selectedItems.FirstOrDefault()!;
            }
            dragInfo.Effects = DragDropEffects.All;
            // dropInfo is null here, so the status shows only the generic drop hint.
            UpdateDragStatus(dragInfo.Data, null);
        }

        /// <summary>
        /// These end-of-drag callbacks each clear the status line, whichever way the drag ends.
        /// </summary>
        public void Dropped(IDropInfo dropInfo)
        {
            DragDropStatus = string.Empty;
        }
        public void DragDropCopyFailed(IDropInfo dropInfo) => DragDropStatus = string.Empty;
        public void DragCancelled() => DragDropStatus = string.Empty;
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) => DragDropStatus = string.Empty;

        /// <summary>
        /// Logs exceptions raised during drag-drop; returning false tells the drag-drop library the
        /// exception was not handled here.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            _logger.Error(exception, "Erreur lors de l'opération drag-drop");
            return false;
        }

        /// <summary>
        /// Reports a failed service result: its message, or a generic French text if it has none,
        /// goes into Status and an error notification. Returns whether the result succeeded, though
        /// the callers in this class ignore the return value.
        /// </summary>
        protected virtual bool HandleApiResult<T>(Accecia.Framework.Net.UI.Core.Model.ApiResult<T> result)
        {
            if(result.IsSuccess)
            {
                return true;
            }
            else
            {
                Status = result.ErrorMessage ?? "Une erreur inconnue est survenue.";
                NotifyError(Status);
                return false;
            }
        }

        /// <summary>
        /// Sets IsHighlighted on every card in the planned weeks. A null or empty selection
        /// highlights every card; otherwise a card is highlighted when any of its assignees shares
        /// an Id with any selected user. Example: selecting two technicians highlights the cards
        /// assigned to either of them. Stock items are not touched.
        /// </summary>
        public void UpdateSelectedUsersHighlight(List<InterventionUserToList>? selectedUsers)
        {
            if (PlannedWeeks == null) return;

            foreach (var week in PlannedWeeks)
            {
                if (week.DisplayInterventions == null) continue;

                foreach (var item in week.DisplayInterventions)
                {
                    if (selectedUsers == null || !selectedUsers.Any())
                    {
                        item.IsHighlighted = true;
                    }
                    else
                    {
                        bool shouldHighlight = item.Intervention.SelectedUsers != null &&
                                               item.Intervention.SelectedUsers.Any(u =>
                                                   selectedUsers.Any(su => su.Id == u.Id));
                        item.IsHighlighted = shouldHighlight;
                    }
                }
            }
        }
        #endregion DRAG_DROP INTERFACE IMPLEMENTATION
    }
}
