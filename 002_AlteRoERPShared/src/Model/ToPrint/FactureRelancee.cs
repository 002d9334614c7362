/*
 * One unpaid invoice listed in a reminder, with its dates, original and outstanding amounts and
 * days overdue.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class FactureRelancee
{
    public required string NumeroFacture { get; set; }
    public DateTime DateFacture { get; set; }
    public DateTime DateEcheance { get; set; }
    public decimal MontantOriginalTTC { get; set; }
    public decimal MontantDu { get; set; }
    public int JoursRetard { get; set; }
}
