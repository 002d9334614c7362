/*
 * Carries the rendered report bytes of a Facture print preview.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class FacturePrintPreviewResponse
{
    public byte[] ReportData { get; set; }
}
