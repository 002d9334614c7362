/*
 * One row of the VAT summary for one rate, with its base, amount, category code and optional
 * exemption label.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class TvaRecap
{
    public decimal Taux { get; set; }
    public decimal BaseHT { get; set; }
    public decimal MontantTva { get; set; }
    /// <summary>
    /// Catégorie code from invoice - "S" = Standard
    /// </summary>
    public string CodeCategorie { get; set; } = "S";
    public string? LibelleExoneration { get; set; }
    /// <summary>
    /// A zero rate prints as exempt; otherwise trailing zeros are dropped, so 20.00 gives "20 %"
    /// and 5.50 gives "5.5 %", with the decimal separator from the current culture.
    /// </summary>
    public string LibelleTaux
    {
        get
        {
            if (Taux == 0)
                return "Exonéré";
            return $"{Taux:0.##} %";
        }
    }
}
