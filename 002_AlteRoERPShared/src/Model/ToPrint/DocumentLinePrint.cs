/*
 * One printed document line with pricing and VAT data. It computes a label, VAT and gross amounts,
 * a short unit label, and derived flags that tell the renderer whether the line is a subtotal
 * title, standard title, comment or standard line.
 */
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.ToPrint;

public class DocumentLinePrint
{
    public int? Id { get; set; }
    public int? DocumentId { get; set; }
    public int NumeroLigne { get; set; }
    public int? ArticleId { get; set; }
    public string? ReferenceProduit { get; set; }
    public string? ReferenceAcheteur { get; set; }
    public string UniteMesure { get; set; } = "";
    /// <summary>
    /// Reads and writes UniteMesure, so both names always hold the same value.
    /// </summary>
    public string? Unite { get => UniteMesure; set => UniteMesure = value; }
    public string? DescriptionComplementaire { get; set; }
    public DateTime? DateDebutService { get; set; }
    public DateTime? DateFinService { get; set; }
    public decimal? Quantite { get; set; }
    public decimal? PrixCatalogueHT { get; set; }
    public decimal? TauxRemise { get; set; }
    public decimal? RemiseMontant { get; set; }
    public decimal? PrixUnitaireHT { get; set; }
    public decimal MontantHT { get; set; }
    public decimal? TauxTva { get; set; }
    public string? Notes { get; set; }

    public string? Descom { get; set; }
    public string? DescomClear { get; set; }

    /// <summary>
    /// Prefers DescomClear, then Descom, and falls back to an empty string, so it is never null.
    /// </summary>
    public string Designation => DescomClear ?? Descom ?? "";
    /// <summary>
    /// Rounded to cents, with a null rate counted as 0: 100.00 HT at rate 20 gives 20.00.
    /// MontantTVA is only a second name for this value.
    /// </summary>
    public decimal MontantTva => Math.Round(MontantHT * (TauxTva ?? 0) / 100, 2);
    public decimal MontantTVA => this.MontantTva;
    /// <summary>
    /// Adds the already rounded VAT: 33.33 HT at rate 20 gives 6.666 rounded to 6.67, so the result
    /// is 40.00.
    /// </summary>
    public decimal MontantTTC => Math.Round(MontantHT + MontantTva, 2);

    /// <summary>
    /// Maps unit codes to short labels; C62 prints nothing, and any unknown code prints as stored.
    /// </summary>
    public string LibelleUnite => UniteMesure switch
    {
        "C62" => "",
        "HUR" => "h",
        "DAY" => "j",
        "MON" => "mois",
        "KGM" => "kg",
        "MTR" => "m",
        "MTK" => "m²",
        "LTR" => "L",
        _ => UniteMesure
    };

    public int? LineLevel { get; set; }
    public string? LineLevelText { get; set; }
    public bool HasSubTotal { get; set; }
    public bool IsTitle { get; set; }
    public bool IsOptional { get; set; }
    public bool IsOptionalSelected { get; set; }
    /// <summary>
    /// Non-optional lines always count; optional lines count only when selected.
    /// </summary>
    public bool IsIncludedInTotal => !IsOptional || IsOptionalSelected;

    public bool IsSubTotal { get; set; }
    public bool IsTotal { get; set; }
    public bool IsEmpty { get; set; }
    /// <summary>
    /// Classification in priority order: lines flagged subtotal, total or empty first, then
    /// subtotal title, then standard title, then comment, and standard for the rest. The four
    /// derived flags exclude one another.
    /// </summary>
    public bool IsSubTotalTitle => !IsSubTotal && !IsTotal && !IsEmpty && HasSubTotal;
    public bool IsStandardTitle => !IsSubTotal && !IsTotal && !IsEmpty && !IsSubTotalTitle && IsTitle;
    /// <summary>
    /// Quantity and unit price both read as zero (null counts as 0), so a line with zero quantity
    /// and null price is a comment even if MontantHT is nonzero.
    /// </summary>
    public bool IsComment => !IsSubTotal && !IsTotal && !IsEmpty && !IsSubTotalTitle && !IsTitle && (Quantite ?? 0) == 0 && (PrixUnitaireHT ?? 0) == 0;
    public bool IsStandard => !IsSubTotal && !IsTotal && !IsSubTotalTitle && !IsStandardTitle && !IsComment && !IsEmpty;
}
