/*
 * Wraps the FactureToEdit to be saved when the Facture is generated.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class FactureGenerateRequest
{
    public FactureToEdit ItemToSave{ get; set; }
}
