/*
 * Carries the rendered report bytes of a Devis print preview.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class DevisPrintPreviewResponse
{
    public byte[] ReportData { get; set; }
}
