/*
 * User attached to an intervention, with name parts and nullable active and responsible flags.
 */
using Accecia.Framework.Net.Core.Model.Base;
using System.Linq;

namespace AlteRo.ERP.Shared.Model
{
	public class InterventionUserToList : ObjectWithId
	{
		public int? InterventionId { get; set; }
		public string? FirstName { get; set; }
		public string? LastName { get; set; }

		/// <summary>
		/// Always joins with one space, and nulls become empty text, so FirstName "X" alone gives
		/// "X " with a trailing space.
		/// </summary>
		public string? FullName => string.Join(" ", new string[] { FirstName, LastName });

		public bool? IsActive { get; set; }
		public bool? IsResponsable { get; set; }
	}
}
