/*
 * Summary row for one document of a deal, with a readable type name and the remaining balance.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class DealDocumentSituation
{
    public string? NumeroDocument { get; set; }
    public short DocumentType { get; set; } // 1: Devis, 2: Facture, 3: Avoir

    public string DocumentTypeName => DocumentType switch
    {
        1 => "Devis",
        2 => "Facture",
        3 => "Avoir",
        _ => "Autre"
    };

    public decimal TotalTTC { get; set; }
    public decimal? MontantRegle { get; set; }
    /// <summary>
    /// Quotes (type 1) have no balance. For other types a null MontantRegle makes the result null,
    /// and TTC 120 with 50 paid gives 70.
    /// </summary>
    public decimal? ResteARegler => DocumentType != 1 ? (TotalTTC - MontantRegle) : null;
    public DateTime DateDocument { get; set; }
}
