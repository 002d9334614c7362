/*
 * Entity row for lists: company identifiers, EBP type, legal numbers, accounting code, active
 * state, and main contact and address fields.
 */
using System.Text.Json.Serialization;
using static AlteRo.ERP.Shared.Enums;
using Accecia.Framework.Net.Core.Extensions;

namespace AlteRo.ERP.Shared.Model
{
	public class EntityToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public string? EbpId { get; set; }

		public Model.Enums.EntityType EbpTypeId { get; set; }
		/// <summary>
		/// Calls the framework's GetDescription extension on every read, so the text shown depends
		/// on that extension.
		/// </summary>
		public string TypeDisplay
		{
			get
			{
				return EbpTypeId.GetDescription();
			}
		}
		public string? Name { get; set; }
		public string? Siren { get; set; }
		public string? Siret { get; set; }
		public string? VatNumber { get; set; }
		public string? CodeComptable { get; set; }
		/// <summary>
		/// A raw int rather than an enum, so its value is not checked here.
		/// </summary>
		public int CustomerTypology { get; set; }
		public EntityActiveState ActiveState { get; set; }

		public string? MainContactName { get; set; }
		public string? MainAddressCity { get; set; }
		public string? MainAddressZipCode { get; set; }
	}
}
