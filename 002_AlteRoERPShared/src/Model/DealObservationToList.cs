/*
 * Observation note on a deal with its author and date; ObservationShort shortens long text.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
	public class DealObservationToList
	{
		public int Id { get; set; }
		public int DealId { get; set; }
		public int UserId { get; set; }
		public string? UserFullName { get; set; }
		public DateTime DateObs { get; set; }

		public string Observation { get; set; } = string.Empty;
		public string ObservationShort 
		{ 
			get
			{
				// Text up to 80 characters passes unchanged. Longer text keeps 77 characters plus
				// "...", so a 100-character note becomes exactly 80.
				if(Observation.Length <= 80)
				{ 
					return Observation;
				}
				return Observation.Substring(0, 77) + "...";
			}
		}
	}
}
