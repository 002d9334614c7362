/*
 * Bank account row for lists: name, bank, IBAN and default and active flags, without the account
 * parts.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class RibToList
	{
		public int Id { get; set; }
		public int AppCompanyId { get; set; }
		public string? Name { get; set; }
		public string? Banque { get; set; }
		public bool IsDefault { get; set; }
		public bool IsActive { get; set; }

		public string? Iban { get; set; }
	}
}
