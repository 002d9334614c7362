/*
 * Request wrapping the DevisToEdit item to generate; the item may be null.
 */
namespace AlteRo.ERP.Shared.Model.Service;

public class DevisGenerateRequest
{
    public DevisToEdit? ItemToSave { get; set; }
}
