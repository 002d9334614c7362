/*
 * Wraps the DevisToEdit to render as a print preview.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class DevisPrintPreviewRequest
{
    public DevisToEdit ItemToPrint { get; set; }
}
