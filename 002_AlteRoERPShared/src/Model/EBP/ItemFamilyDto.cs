/*
 * An EBP article family with its GUID, id, caption and raw JSON.
 */
namespace AlteRo.ERP.Shared.Model.EBP;

public class ItemFamilyDto
{
	public Guid EbpUniqueArticleFamilyId { get; set; }
	public string EbpId { get; set; }
	public string Caption { get; set; }
	public string EbpRaw { get; set; }
}
