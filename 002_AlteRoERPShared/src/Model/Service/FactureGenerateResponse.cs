/*
 * Returns the report bytes, the new Facture number and an optional saved item id.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class FactureGenerateResponse
{
    public byte[] OriginalReportData { get; set; }
    public string NewFactureNumber { get; set; }
    public int? SavedItemId { get; set; }
}
