/*
 * Editable bank account of a company: domestic account parts, IBAN and BIC, and default and active
 * flags. IsActive starts as true.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class RibToEdit
	{
		public int? Id { get; set; }
		public int AppCompanyId {  get; set; }
		public string? Name { get; set; }
		public string? Banque { get; set; }
		public string? Code { get; set; }
		public string? Guichet { get; set; }
		public string? Compte { get; set; }
		public string? Cle { get; set; }
		public bool IsDefault { get; set; }
		public bool IsActive { get; set; } = true;

		public string? Iban { get; set; }
		public string? BicSwift { get; set; }
	}
}
