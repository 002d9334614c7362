/*
 * Article family row for one company: local id, EBP identifiers and caption.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class ArticleFamilyToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpUniqueArticleFamilyId { get; set; }
		public string? EbpId { get; set; }
		public string? Caption { get; set; }
	}
}
