/*
 * Holds one editable line of an invoice's VAT summary: rate, taxable base, VAT amount, category
 * code and exemption label, each exposed through toolkit-generated notifying properties. A
 * read-only label shows "Exonéré" for a zero rate and the formatted percentage otherwise.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

/// <summary>
/// Ligne éditable du récapitulatif TVA d'une facture
/// </summary>
public partial class BFactureTvaRecapToEdit : ObservableObject
{
    #region Identifiants
    public int? Id { get; set; }
    public int? FactureId { get; set; }
    #endregion

    #region Observable Properties

    /// <summary>
    /// The rate is stored as a fraction: the percent format multiplies it by 100, so 0.2 displays
    /// as "20%".
    /// </summary>
    [ObservableProperty]
    private decimal taux;

    [ObservableProperty]
    private decimal baseHT;

    [ObservableProperty]
    private decimal montantTva;

    /// <summary>
    /// Every new line starts with category "S" until it is changed.
    /// </summary>
    [ObservableProperty]
    private string codeCategorie = "S";

    [ObservableProperty]
    private string? libelleExoneration;

    #endregion

    #region Propriétés calculées UI

    /// <summary>Libellé du taux pour affichage</summary>
    public string LibelleTaux =>
        Taux == 0 ? "Exonéré" : $"{Taux:0.##%}";

    #endregion
}
