/*
 * Turns a numbering format into a document number by replacing a single [Nd] counter token with
 * the zero-padded counter, then [A4] and [A2] with a year and [M2] with the sending month. The
 * year comes from the sending date unless a fiscal-year mode and start month are both given. A
 * blank format returns an empty string, while a missing, repeated or too-narrow counter token
 * returns null, so callers must tell the two apart.
 */
using Accecia.Framework.Net.Core.Model.Enums;

namespace AlteRo.ERP.Shared.Extensions
{
    public static class NumberingExtensions
    {
        public static string? Numbering_FormatNumber(this string numberFormat, int counterValue,
            CounterInitialisationMode? counterInitialisationMode, DateTime sendingDate, int? fiscalYearStartMonth)
        {

            if (string.IsNullOrWhiteSpace(numberFormat))
                return string.Empty;

            // Fiscal modes take the calendar year in which the fiscal year holding the sending
            // date began, or that year plus one: with start month 9 and a sending date in March of
            // year Y, the fiscal start is 1 September of Y-1, so N gives Y-1 and N+1 gives Y; an
            // October sending date gives Y and Y+1. A start month outside 1–12 makes the DateTime
            // constructor throw.
            DateTime dateForYear = sendingDate;
            if (counterInitialisationMode == CounterInitialisationMode.FiscalYearStartedInN
                || counterInitialisationMode == CounterInitialisationMode.FiscalYearStartedInNPlus1)
            {
                if (fiscalYearStartMonth != null)
                {
                    DateTime fiscalYearStartDate = new DateTime(sendingDate.Year, (int)fiscalYearStartMonth, 1);
                    if (fiscalYearStartDate > sendingDate) fiscalYearStartDate = fiscalYearStartDate.AddYears(-1);

                    if (counterInitialisationMode == CounterInitialisationMode.FiscalYearStartedInN)
                        dateForYear = new DateTime(fiscalYearStartDate.Year, 1, 1);
                    else if (counterInitialisationMode == CounterInitialisationMode.FiscalYearStartedInNPlus1)
                        dateForYear = new DateTime(fiscalYearStartDate.Year + 1, 1, 1);
                }
            }

            System.Text.RegularExpressions.Regex regCounterFormat = new System.Text.RegularExpressions.Regex(@"\[{1}N{1}\d{1}\]{1}");
            var matchesCounterFormat = regCounterFormat.Matches(numberFormat);
            // Exactly one counter token is required, so "FA-[A4]" and "[N5]-[N5]" both return
            // null.
            if (matchesCounterFormat.Count != 1) return null;

            System.Text.RegularExpressions.Regex regNumFormat = new System.Text.RegularExpressions.Regex(@"\d{1}");
            var matchesNumFormat = regNumFormat.Matches(matchesCounterFormat[0].Groups[0].Value);
            if (matchesNumFormat.Count != 1) return null;

            int numFormat;
            if (!int.TryParse(matchesNumFormat[0].Groups[0].Value, out numFormat)) return null;
            // The width must be 3 to 9, so [N2] returns null.
            if (numFormat < 3 || numFormat > 9) return null;

            // D padding only widens: 42 with [N5] becomes 00042, while 123456 stays 123456 and a
            // negative value keeps its minus sign.
            string counterFormat = counterValue.ToString("D" + numFormat.ToString());
            string numberFormatted = regCounterFormat.Replace(numberFormat, counterFormat);

            System.Text.RegularExpressions.Regex regANNEE = new System.Text.RegularExpressions.Regex(@"\[{1}A{1}4{1}\]{1}");
            // Year tokens use the fiscal-adjusted date, but the month token uses the sending date
            // itself; FA-[A4][M2]-[N5] with counter 42, a March sending date in year Y and no
            // fiscal mode gives FA-Y03-00042.
            numberFormatted = regANNEE.Replace(numberFormatted, string.Format("{0:yyyy}", dateForYear));
            System.Text.RegularExpressions.Regex regAN = new System.Text.RegularExpressions.Regex(@"\[{1}A{1}2{1}\]{1}");
            numberFormatted = regAN.Replace(numberFormatted, string.Format("{0:yy}", dateForYear));
            System.Text.RegularExpressions.Regex regMOIS = new System.Text.RegularExpressions.Regex(@"\[{1}M{1}2{1}\]{1}");
            numberFormatted = regMOIS.Replace(numberFormatted, string.Format("{0:MM}", sendingDate));

            return numberFormatted;
        }
    }

}
