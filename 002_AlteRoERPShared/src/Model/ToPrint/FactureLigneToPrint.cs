/*
 * Invoice line that exposes the base DocumentId under the name FactureId.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class FactureLigneToPrint : DocumentLinePrint
{
    public int? FactureId { get => DocumentId; set => DocumentId = value; }
}
