/*
 * Builds a fixed quote sample for print previews. Its lines come from
 * MockSharedData.GetLignesService, and the VAT table and totals are derived from them as in the
 * other providers. The user, seller and address header fields are literals.
 */
using AlteRo.ERP.Shared.Model.ToPrint;
using System;
using System.Linq;

namespace AlteRo.ERP.Shared.Providers
{
	public static class DevisMockProvider
	{
		public static DevisToPrint GetMockData()
		{
			// Totals depend entirely on these shared lines, so a change to GetLignesService
			// changes the quote's HT, TVA and TTC.
			var lignes = MockSharedData.GetLignesService();
			var tableauTva = MockSharedData.BuildTableTva(lignes);
			var totalHT = lignes.Sum(l => l.MontantHT);
			var totalTVA = tableauTva.Sum(t => t.MontantTva);

			return new DevisToPrint
			{
				NumeroDocument = "DEV-2026-0018",
				Date = DateTime.Now,
				DateValidite = DateTime.Now.AddDays(30),
				Devise = "EUR",
				UserId = 1,
				UserFirstName = "Jean",
				UserLastName = "Créateur",
				SellerUserId = 2,
				SellerFirstName = "Pierre",
				SellerLastName = "Commercial",
				Emetteur = MockSharedData.GetEmetteur(),
				Client = MockSharedData.GetClient(),
				ClientFacture = MockSharedData.GetClient(),
				ClientLivraison = MockSharedData.GetClient(),
				EntityEntete_Contractant = "Donneur d'ordre\n123 Rue de la Paix\n75000 Paris",
				EntityEntete_Facture = "Client Facturé\n456 Avenue de la République\n75000 Paris",
				EntityEntete_Livraison = "Adresse Chantier\n789 Rue du Progrès\n33000 Bordeaux",
				Objet = "Prestation de conseil et formation .NET",
				Lignes = lignes,
				TableauTva = tableauTva,
				TotalHT = totalHT,
				TotalTVA = totalTVA,
				TotalTTC = totalHT + totalTVA,
				NetAPayer = totalHT + totalTVA,
				MentionsLegales = "Devis valable 30 jours. Toute commande implique l'acceptation de nos CGV."
			};
		}
	}
}
