/*
 * Lays out one calendar week of planned interventions on a seven-column grid, one column per day.
 * The week constructor keeps only interventions that have both planned dates and that overlap the
 * week. For each, it clips the planned range to the week, turns it into a start column and span,
 * and places it in the lowest row that is free across that span. Each placed intervention becomes
 * an item holding its grid position, whether it runs past either edge of the week, and a highlight
 * flag. The week also builds one day item per column.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToPlan;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

public class CalendarWeek
{
    public DateOnly StartDate { get; }
    public DateOnly EndDate { get; }

    /// <summary>
    /// The week number follows ISO 8601 via ISOWeek, so days near the start or end of January may
    /// report week 52, 53 or 1.
    /// </summary>
    public string Label => $"Semaine {GetIsoWeekNumber(StartDate)}";
    public string DateRangeLabel => $"Du {StartDate:dd/MM} au {EndDate:dd/MM/yyyy}";

    public CalendarWeek(DateOnly start, DateOnly end)
    {
        StartDate = start;
        EndDate = end;
    }

    private static int GetIsoWeekNumber(DateOnly date)
    {
        var dt = new DateTime(date.Year, date.Month, date.Day);
        return System.Globalization.ISOWeek.GetWeekOfYear(dt);
    }

    public override string ToString() => $"{Label} ({DateRangeLabel})";
}

public class PlannedWeekViewModel
{
    public CalendarWeek Week { get; }
    public ObservableCollection<BInterventionToPlan> Interventions { get; }
    public List<PlannedDayViewModel> Days { get; }
    public List<PlannedInterventionViewModel> DisplayInterventions { get; }

    public int TotalCount => Interventions.Count;
    /// <summary>
    /// An intervention counts as done when it has an actual intervention date, whatever its planned
    /// dates are.
    /// </summary>
    public int CompletedCount => Interventions.Count(i => i.Date_Intervention.HasValue);
    public int PendingCount => Interventions.Count(i => !i.Date_Intervention.HasValue);
    public string SummaryText => $"{CompletedCount}/{TotalCount} réalisée(s)";
    public bool HasInterventions => TotalCount > 0;

    public int MaxRows { get; private set; }

    public PlannedWeekViewModel(CalendarWeek week, ObservableCollection<BInterventionToPlan> interventions)
    {
        Week = week;
        Interventions = interventions;
        Days = new List<PlannedDayViewModel>();
        var rowsOccupancy = new List<bool[]>();
        var displayList = new List<PlannedInterventionViewModel>();

        // The seven days always start at StartDate and do not depend on EndDate.
        for (var d = 0; d < 7; d++)
            Days.Add(new PlannedDayViewModel(Week.StartDate.AddDays(d), this));

        // Earlier starts come first, and among equal starts the longest planned span comes first,
        // so long bars claim the lower rows.
        var sortedInterventions = Interventions
            .OrderBy(i => i.Date_Planifiee_Debut)
            .ThenByDescending(i => (i.Date_Planifiee_Fin?.DayNumber ?? 0) - (i.Date_Planifiee_Debut?.DayNumber ?? 0))
            .ToList();

        foreach (var intervention in sortedInterventions)
        {
            // An intervention missing either planned date is not drawn but still counts in
            // TotalCount and the other counts.
            if (!intervention.Date_Planifiee_Debut.HasValue) continue;
            if (!intervention.Date_Planifiee_Fin.HasValue) continue;

            // With a Monday week start, an intervention planned from the previous Friday to
            // Wednesday is clipped to Monday–Wednesday, giving startCol 0, colSpan 3 and
            // continuesFromPrev true.
            var start = intervention.Date_Planifiee_Debut.Value < Week.StartDate
                ? Week.StartDate
                : intervention.Date_Planifiee_Debut.Value;
            var end = intervention.Date_Planifiee_Fin.Value > Week.EndDate
                ? Week.EndDate
                : intervention.Date_Planifiee_Fin.Value;

            var startCol = start.DayNumber - Week.StartDate.DayNumber;
            var colSpan = end.DayNumber - start.DayNumber + 1;

            if (startCol < 0) startCol = 0;
            if (startCol + colSpan > 7) colSpan = 7 - startCol;
            // The span is zero or negative when the intervention lies entirely before or after the
            // week.
            if (colSpan <= 0) continue;

            var continuesFromPrev = intervention.Date_Planifiee_Debut.Value < Week.StartDate;
            var continuesToNext = intervention.Date_Planifiee_Fin.Value > Week.EndDate;

            var row = 0;
            // First-fit search: the loop always ends, because when every existing row is taken it
            // adds a new empty row, which is free.
            while (true)
            {
                if (row >= rowsOccupancy.Count)
                    rowsOccupancy.Add(new bool[7]);

                var rowFree = true;
                for (var c = startCol; c < startCol + colSpan; c++)
                    if (rowsOccupancy[row][c]) { rowFree = false; break; }

                if (rowFree) break;
                row++;
            }

            for (var c = startCol; c < startCol + colSpan; c++)
                rowsOccupancy[row][c] = true;

            displayList.Add(new PlannedInterventionViewModel(
                intervention, startCol, colSpan, row, continuesFromPrev, continuesToNext));
        }

        DisplayInterventions = displayList;
        // An empty week still reports one row.
        MaxRows = rowsOccupancy.Count > 0 ? rowsOccupancy.Count : 1;
    }
}

public class PlannedDayViewModel
{
    public DateOnly Date { get; }
    public string DayName => Date.ToString("ddd", new System.Globalization.CultureInfo("fr-FR"));
    public string DayNumber => Date.Day.ToString();
    public PlannedWeekViewModel ParentWeek { get; }

    public PlannedDayViewModel(DateOnly date, PlannedWeekViewModel parentWeek)
    {
        Date = date;
        ParentWeek = parentWeek;
    }
}

public class PlannedInterventionViewModel(
    BInterventionToPlan intervention,
    int column,
    int columnSpan,
    int row,
    bool continuesFromPrev,
    bool continuesToNext) : ObservableObject
{
    /// <summary>
    /// Items start highlighted.
    /// </summary>
    private bool _isHighlighted = true;

    public BInterventionToPlan Intervention { get; } = intervention;
    public DealToList? Deal => Intervention.Deal;
    public int Column { get; } = column;
    public int ColumnSpan { get; } = columnSpan;
    public int Row { get; } = row;
    public bool ContinuesFromPreviousWeek { get; } = continuesFromPrev;
    public bool ContinuesToNextWeek { get; } = continuesToNext;
    /// <summary>
    /// WPF CornerRadius takes top-left, top-right, bottom-right, bottom-left, so the left corners
    /// are square when the bar continues from the previous week and the right corners are square
    /// when it continues into the next.
    /// </summary>
    public CornerRadius CornerRadius { get; } = new(
        continuesFromPrev ? 0 : 6,
        continuesToNext ? 0 : 6,
        continuesToNext ? 0 : 6,
        continuesFromPrev ? 0 : 6);

    public bool IsHighlighted
    {
        get => _isHighlighted;
        set => SetProperty(ref _isHighlighted, value);
    }
}
