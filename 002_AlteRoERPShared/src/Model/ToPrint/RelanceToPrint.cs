/*
 * Print model for a payment reminder listing unpaid invoices; the reminder number picks a level
 * text that, upper-cased, also becomes the title.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class RelanceToPrint : DocumentPrintBase
{
    public override string DocumentTitle => NiveauRelance.ToUpperInvariant();

    public int NumeroRelance { get; set; } = 1;
    /// <summary>
    /// 1 and 2 give the first two levels; any other value, including 0, negatives or anything above
    /// 2, gives the formal notice wording.
    /// </summary>
    public string NiveauRelance => NumeroRelance switch
    {
        1 => "Relance amiable",
        2 => "Relance formelle",
        _ => "Mise en demeure"
    };

    public DateTime DateLimitePaiement { get; set; }

    public List<FactureRelancee> FacturesImpayees { get; set; } = new();

    public string? Iban { get; set; }
    public string? Bic { get; set; }
    public string? NomBanque { get; set; }

    public string? TexteIntroductif { get; set; }
    public string? TexteConclusion { get; set; }
    public string? MentionTribunal { get; set; }
}
