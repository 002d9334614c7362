/*
 * One TVA recap row of an invoice: rate, category code, taxable base, tax amount and an optional
 * exemption label.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class FactureTvaRecapToEdit
	{
		public int? Id { get; set; }
		public int? FactureId { get; set; }
		public decimal Taux { get; set; }
		public string? CodeCategorie { get; set; } = "S"; // S = Standard
		public decimal BaseHT { get; set; }
		public decimal MontantTva { get; set; }
		public string? LibelleExoneration { get; set; }
	}
}
