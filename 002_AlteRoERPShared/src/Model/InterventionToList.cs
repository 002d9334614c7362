/*
 * Intervention row for lists, derived from ObjectWithId. It holds full user objects instead of
 * ids, a responsible user, dates, time spent, mileage, notes, billing flags and devis and invoice
 * ids. SelectedUsers_Display turns the users into one text.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Accecia.Framework.Net.Core.Model.Base;

namespace AlteRo.ERP.Shared.Model
{
	public class InterventionToList : ObjectWithId
	{
		public bool IsActive { get; set; }

		public DealToList? Deal { get; set; }

		public List<InterventionUserToList>? SelectedUsers { get; set; } 

		public string SelectedUsers_Display
		{
			get
			{
				// Joins each FullName with a comma and no space, then trims trailing commas. Two
				// users give "A B,C D". A null or empty list gives an empty string.
				string result = string.Empty;
				if(SelectedUsers != null)
				{
					foreach(InterventionUserToList u in SelectedUsers)
					{
						result += u.FullName + ",";
					}
					result = result.TrimEnd(',');
				}
				return result;
			}
		}
		public InterventionUserToList? ResponsableUser { get; set; } 
		public DateOnly? Date_Planifiee_Debut { get; set; }
		public DateOnly? Date_Planifiee_Fin { get; set; }
		public DateOnly? Date_Intervention { get; set; }
		public int? Temps_Passe { get; set; }
		public decimal? Kilometrage { get; set; }

		public string? Observations { get; set; }         
		public string? A_Faire { get; set; }

		public bool Intervention_Facturee { get; set; }
		public bool A_Finir { get; set; }

		public int? DevisId { get; set; }
		public int? FactureId { get; set; }
	}
}
