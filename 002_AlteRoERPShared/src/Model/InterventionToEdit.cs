/*
 * Editable intervention. It holds an active flag, a deal, assigned users by id and a responsible
 * user id, planned and actual dates, start and end times, time spent, mileage, notes, billing
 * flags, and links to a devis and an invoice with their number and state.
 */
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
	public class InterventionToEdit
	{
		public int? Id { get; set; }


		// --- Statut ---
		public bool IsActive { get; set; }

		public DealToList? Deal { get; set; }
		/// <summary>
		/// No initializer, so this is null until assigned; callers must set a list before adding
		/// ids.
		/// </summary>
		public List<int> SelectedUserIds { get; set; }
		public int? ResponsableUserId { get; set; }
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

		/// <summary>
		/// Times are stored apart from the dates, and nothing here checks that start comes before
		/// end.
		/// </summary>
		public TimeOnly? Heure_Debut { get; set; }
		public TimeOnly? Heure_Fin { get; set; }

		// --- LIAISON DEVIS ---
		public int? DevisId { get; set; }
		public string? NumDevis { get; set; }
		/// <summary>
		/// EtatDevis and EtatFacture are raw short values, not the StatutDevis and StatutFacture
		/// enums used in the list rows.
		/// </summary>
		public short? EtatDevis { get; set; }

		// --- LIAISON FACTURE ---
		public int? FactureId { get; set; }
		public string? NumFacture { get; set; }
		public short? EtatFacture { get; set; }

		// --- FLAG D'ATTENTE FACTURATION ---
		public bool Facture_Attente { get; set; }
	}
}
