/*
 * Editable dunning for one invoice: its level settings by id or as an object, its own two text
 * blocks, an optional file and a send date.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class RelanceToEdit
	{
		public int FactureId { get; set; }		
		public int? RelanceParametresId { get; set; }
		public RelanceParametresToEdit? RelanceParametres { get; set; }
		public string? Texte1 { get; set; }
		public string? Texte2 { get; set; }
		public int? AppFileId { get; set; }
		public DateTime? DateEnvoi { get; set; }
	}
}
