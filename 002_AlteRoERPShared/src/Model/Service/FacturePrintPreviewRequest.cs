/*
 * Wraps the FactureToEdit to render as a print preview.
 */
namespace AlteRo.ERP.Shared.Model.Service
{
    public class FacturePrintPreviewRequest
    {
        public FactureToEdit ItemToPrint { get; set; }
    }
}
