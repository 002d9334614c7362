/*
 * Returns the report bytes, the new Devis number and an optional saved item id.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class DevisGenerateResponse
{
    public byte[] OriginalReportData { get; set; }
    public string NewDevisNumber { get; set; }
    public int? SavedItemId { get; set; }
}
