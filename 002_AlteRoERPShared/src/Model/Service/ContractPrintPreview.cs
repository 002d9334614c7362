/*
 * Carries a contract to print and returns the rendered report as raw bytes.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class ContractPrintPreviewRequest
{
    public ContractToEdit? ItemToPrint { get; set; }
}

public class ContractPrintPreviewResponse
{
    public byte[]? ReportData { get; set; }
}
