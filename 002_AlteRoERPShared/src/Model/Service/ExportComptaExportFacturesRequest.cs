/*
 * Lists the Facture ids to export for one company; the list starts empty.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class ExportComptaExportFacturesRequest
{
    public List<int> FactureIds { get; set; } = new List<int>();
    public int CompanyId { get; set; }
}
