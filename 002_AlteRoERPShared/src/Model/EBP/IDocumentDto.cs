namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Represents the common contract for all EBP document DTOs.
/// Enables a centralized implementation of common properties in the client-side logic.
/// </summary>
public interface IDocumentDto
{
	/// <summary>
	/// Shared by purchase and sale DTOs; DocumentType is left out because the two use different
	/// types for it.
	/// </summary>
	int Id { get; set; }
	int CompanyId { get; set; }
	Guid? EbpId { get; set; }
	string DocumentNumber { get; set; }
	DateTime? DocumentDate { get; set; }
	decimal AmountHt { get; set; }
	decimal AmountTtc { get; set; }
	string EbpRaw { get; set; }
	List<AppFileDto> Attachments { get; set; }
}
