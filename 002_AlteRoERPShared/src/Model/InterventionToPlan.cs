/*
 * Intervention data for planning. It has the same users, dates, notes and flags as the list row,
 * but adds a nullable Id and start and end times and has no devis or invoice links.
 * SelectedUsers_Display is built the same way.
 */
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
	public class InterventionToPlan
	{
		public int? Id { get; set; }


		// --- Statut ---
		public bool IsActive { get; set; }

		public DealToList? Deal { get; set; }


		public List<InterventionUserToList>? SelectedUsers { get; set; } 

		public string SelectedUsers_Display
		{
			get
			{
				// Null and empty lists both give an empty string. Otherwise names are joined by
				// commas, e.g. "A B,C D", and a name string is rebuilt on each read.
				string result = string.Empty;
				if (SelectedUsers != null)
				{
					foreach (InterventionUserToList u in SelectedUsers)
					{
						result += u.FullName + ",";
					}
					result = result.TrimEnd(',');
				}
				return result;
			}
		}
		public InterventionUserToList? ResponsableUser { get; set; } 


		// --- Dates & Temps ---
		public DateOnly? Date_Planifiee_Debut { get; set; }
		public DateOnly? Date_Planifiee_Fin { get; set; }
		public DateOnly? Date_Intervention { get; set; }
		public int? Temps_Passe { get; set; }   // Durée en minutes
		public decimal? Kilometrage { get; set; }

		// --- Contenu ---
		public string? Observations { get; set; }         // Note publique
		public string? A_Faire { get; set; }

		// --- État Administratif ---
		public bool Intervention_Facturee { get; set; }
		public bool A_Finir { get; set; }

		public TimeOnly? Heure_Debut { get; set; }
		public TimeOnly? Heure_Fin { get; set; }
	}
}
