/*
 * Checks the string extension that turns a numbering pattern into a document number from a
 * counter, a date, an optional counter-reset mode and a fiscal start month. The tests cover token
 * expansion, blank and rejected patterns, and fiscal-year modes. In the fiscal-year modes only the
 * year tokens move, while the month token keeps the calendar month.
 */
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.Shared.Extensions;

namespace AlteRo.ERP.Tests.Shared;

public class NumberingExtensionsTests
{
    /// <summary>
    /// The patterns tested here use only year and month tokens, so the day and time of this date
    /// never show.
    /// </summary>
    private static readonly DateTime March2025 = new(2025, 3, 15, 14, 30, 0);

    [Fact]
    public void FormatNumber_ExpandsDateTokens_AndPadsCounterWithoutTruncating()
    {
        // [A4] gives 2025, [A2] gives 25, [M2] gives 03 and [N5] pads 42 to 00042. In the next
        // assertion, [N3] leaves 12345 whole rather than cutting it to three digits.
        Assert.Equal("FA2025/25/03-00042",
            "FA[A4]/[A2]/[M2]-[N5]".Numbering_FormatNumber(42, CounterInitialisationMode.CalendarYear, March2025, null));
        Assert.Equal("12345", "[N3]".Numbering_FormatNumber(12345, null, March2025, null));
    }

    [Fact]
    public void FormatNumber_BlankPattern_GivesEmptyString()
    {
        // A whitespace-only pattern yields an empty string, not null, so a blank pattern stays
        // distinct from an invalid one.
        Assert.Equal(string.Empty, "  ".Numbering_FormatNumber(1, null, March2025, null));
    }

    [Theory]
    [InlineData("[A4]-")]
    [InlineData("[N4]-[N5]")]
    [InlineData("[A4]-[N2]")]
    public void FormatNumber_InvalidPattern_GivesNull(string pattern)
    {
        // The first pattern has no [N..] token and the second has two; each of the three must give
        // null rather than a number.
        Assert.Null(pattern.Numbering_FormatNumber(1, null, March2025, null));
    }

    [Theory]
    [InlineData(CounterInitialisationMode.CalendarYear, 9, 2025, 3, "2025-25-03-001")]
    [InlineData(CounterInitialisationMode.FiscalYearStartedInN, 9, 2025, 3, "2024-24-03-001")]
    [InlineData(CounterInitialisationMode.FiscalYearStartedInN, 9, 2025, 9, "2025-25-09-001")]
    [InlineData(CounterInitialisationMode.FiscalYearStartedInNPlus1, 9, 2025, 3, "2025-25-03-001")]
    [InlineData(CounterInitialisationMode.FiscalYearStartedInNPlus1, 9, 2025, 9, "2026-26-09-001")]
    [InlineData(CounterInitialisationMode.FiscalYearStartedInN, null, 2025, 3, "2025-25-03-001")]
    public void FormatNumber_FiscalYearModes_MoveOnlyTheYear(
        CounterInitialisationMode mode, int? startMonth, int year, int month, string expected)
    {
        var date = new DateTime(year, month, 1);

        // With start month 9, FiscalYearStartedInN prints 2024 for March 2025 and 2025 for
        // September. FiscalYearStartedInNPlus1 prints 2025 and 2026 for the same dates. A null
        // start month leaves the calendar year.
        Assert.Equal(expected, "[A4]-[A2]-[M2]-[N3]".Numbering_FormatNumber(1, mode, date, startMonth));
    }

    [Fact]
    public void FormatNumber_FiscalStartMonthOutOfRange_Throws()
    {
        // A start month of 13 must throw ArgumentOutOfRangeException or a type derived from it.
        Assert.ThrowsAny<ArgumentOutOfRangeException>(() =>
            "[N3]".Numbering_FormatNumber(1, CounterInitialisationMode.FiscalYearStartedInN, March2025, 13));
    }
}
