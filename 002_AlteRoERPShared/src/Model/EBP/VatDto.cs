/*
 * An EBP VAT rate keyed by its GUID, with a description, a rate and raw JSON.
 */
namespace AlteRo.ERP.Shared.Model.EBP;

public class VatDto
{
	public Guid EbpId { get; set; }
	public string Description { get; set; }
	public decimal Rate { get; set; }
	public string EbpRaw { get; set; }
}
