/*
 * Contact row for lists, optionally tied to an entity through EntityId. It holds name, email,
 * phone numbers and function, plus flags for the main invoicing and main delivery contact.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class ContactToList
	{
		public int Id { get; set; }
		public int? EntityId { get; set; }
		public int CompanyId { get; set; }

		public Guid? EbpUniqueContactId { get; set; }
		public string? Name { get; set; }
		public string? FirstName { get; set; }
		public string? Email { get; set; }
		public string? Phone { get; set; }
		public string? CellPhone { get; set; }
		public string? Function { get; set; }

		public bool IsMainInvoicing { get; set; }
		public bool IsMainDelivery { get; set; }
	}
}
