/*
 * Abstract base of every printed document model in this set: each subclass supplies its title, and
 * all share issuer, client, number, date, lines, VAT summary, discount and total fields.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public abstract class DocumentPrintBase
{
    public abstract string DocumentTitle { get; }

    public required CompanyToPrint Emetteur { get; set; }
    public required ClientInfoToPrint Client { get; set; }

    public required string NumeroDocument { get; set; }
    public DateTime Date { get; set; }

    public string? Objet { get; set; }
    public string? CommentaireGlobal { get; set; }

    public List<DocumentLinePrint> Lignes { get; set; } = new();

    public List<TvaRecap> TableauTva { get; set; } = new();
    /// <summary>
    /// Fixed slots for the first three VAT rows so a template can bind them directly; a missing row
    /// gives null, and any row past the third is not exposed here.
    /// </summary>
    public TvaRecap? TvaLigne1 => TableauTva?.ElementAtOrDefault(0);
    public TvaRecap? TvaLigne2 => TableauTva?.ElementAtOrDefault(1);
    public TvaRecap? TvaLigne3 => TableauTva?.ElementAtOrDefault(2);

    public decimal? RemiseGlobaleMontant { get; set; }
    public decimal? RemiseGlobalePrct { get; set; }
    public decimal? TotalHTAvantRemise { get; set; }
    /// <summary>
    /// Totals are plain stored values; nothing here computes them from Lignes or TableauTva.
    /// </summary>
    public decimal TotalHT { get; set; }
    public decimal TotalTVA { get; set; }
    public decimal TotalTTC { get; set; }
    public decimal MontantDejaPaye { get; set; }
    public decimal NetAPayer { get; set; }

    public string? MentionsLegales { get; set; }
    public string Devise { get; set; } = "EUR";
}
