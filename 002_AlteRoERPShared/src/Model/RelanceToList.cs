/*
 * Dunning row for lists: one invoice and a level-settings id, with level, title, optional file and
 * send date.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class RelanceToList
	{
		public int FactureId { get; set; }
		public int RelanceParametresId { get; set; }
		public int? Niveau { get; set; }
		public string? Titre { get; set; }
		public int? AppFileId { get; set; }
		public DateTime? DateEnvoi { get; set; }
	}
}
