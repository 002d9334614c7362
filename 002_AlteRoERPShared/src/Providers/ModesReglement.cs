/*
 * Exposes a fixed list of payment modes, each tuple pairing a code string in Item1 with its French
 * label in Item2, kept in declaration order.
 */
namespace AlteRo.ERP.Shared.Providers
{
    public static class ModesReglement
    {
        public static List<Tuple<string, string>> Values { get; } = new List<Tuple<string, string>>()
        {
            new Tuple<string, string>("30", "Virement bancaire"),
            new Tuple<string, string>("48", "Prélèvement"),
            new Tuple<string, string>("10", "Chèque"),
            new Tuple<string, string>("42", "Carte bancaire"),
        };
    }
}
