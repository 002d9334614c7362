/*
 * Devis row for lists. It combines dates, client fields stored as text next to EntityId, HT and
 * TTC totals, status with its date, creator and seller users with display names, a private note
 * and an optional deal link.
 */
using System;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Shared.Model
{
	public class DevisToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public Guid? EbpId { get; set; }
		public string? NumeroDevis { get; set; }
		public DateTime DateDevis { get; set; }
		public DateTime? DateValidite { get; set; }

		// --- Client ---
		public int? EntityId { get; set; }
		public string? EntityName { get; set; }
		public string? EntityCode { get; set; }
		public string? EntityCity { get; set; }

		// --- Financier ---
		public decimal TotalHT { get; set; }
		public decimal TotalTTC { get; set; }

		// --- Suivi ---
		public StatutDevis Statut { get; set; }
		public DateTime? StatutDate { get; set; }
		public string? Objet { get; set; }

		public int? UserId { get; set; }
		public string? UserDisplay { get; set; }

		public int? SellerUserId { get; set; }
		public string? SellerUserDisplay { get; set; }

		/// <summary>
		/// Two stored amounts set from outside; this class does not derive them from TotalHT or
		/// TotalTTC.
		/// </summary>
		public decimal AvancementTotalAmount { get; set; }
		public decimal FactureTotalAmount { get; set; }

		public string? PrivateNote { get; set; }

		/// <summary>
		/// True only when PrivateNote has non-whitespace text, so a null, empty or blank note gives
		/// false.
		/// </summary>
		public bool HasPrivateNote => !string.IsNullOrWhiteSpace(PrivateNote);

		public bool IsEbpArchive { get; set; }

		public int? DealId { get; set; }
		public string? DealCaption { get; set; }
	}
}
