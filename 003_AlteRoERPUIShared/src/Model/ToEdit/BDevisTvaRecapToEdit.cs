/*
 * An editable, change-notifying VAT recap row holding a rate, a taxable base, a tax amount, a
 * category code defaulting to "S" and an optional exemption label.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BDevisTvaRecapToEdit : ObservableObject
{
    public int? Id { get; set; }
    public int? DevisId { get; set; }

    /// <summary>
    /// The rate is stored as a fraction, because the percent format in LibelleTaux multiplies by
    /// 100: 0.2 shows as "20%", and 0 shows as "Exonéré".
    /// </summary>
    [ObservableProperty]
    decimal taux;

    [ObservableProperty]
    decimal baseHT;

    [ObservableProperty]
    decimal montantTva;

    [ObservableProperty]
    string codeCategorie = "S";

    [ObservableProperty]
    string? libelleExoneration;

    /// <summary>
    /// Libellé d'affichage : "20%" ou "Exonéré"
    /// </summary>
    public string LibelleTaux => Taux == 0 ? "Exonéré" : $"{Taux:0.##%}";
}
