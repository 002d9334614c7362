/*
 * Pairs a counter value with a numbering id, a year and a month, every one of them nullable.
 */
namespace AlteRo.ERP.Shared.Model
{
    public class AppCounter
    {

        public int Id { get; set; }

        public int? NumberingId { get; set; }

        public int? Year { get; set; }

        public int? Month { get; set; }

        public int? CounterValue { get; set; }

    }
}
