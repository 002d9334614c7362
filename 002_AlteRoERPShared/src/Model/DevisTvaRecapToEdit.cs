/*
 * Holds one VAT summary row of a quote: rate, category code, taxable base, tax amount and optional
 * exemption label; the category starts as S.
 */
namespace AlteRo.ERP.Shared.Model
{
    public class DevisTvaRecapToEdit
    {
        public int? Id { get; set; }
        public int? DevisId { get; set; }
        public decimal Taux { get; set; }
        public string CodeCategorie { get; set; } = "S"; // "S", "Z", "E", "O"
        public decimal BaseHT { get; set; }
        public decimal MontantTva { get; set; }
        public string? LibelleExoneration { get; set; }
    }
}
