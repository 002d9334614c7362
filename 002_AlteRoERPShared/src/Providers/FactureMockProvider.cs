/*
 * Builds a fixed invoice sample for print previews. It has three lines at two VAT rates and
 * applies a 100 global discount to the HT total. It derives the discount percentage from the
 * pre-discount sum. Its number matches the invoice an avoir sample refers to.
 */
using AlteRo.ERP.Shared.Model.ToPrint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlteRo.ERP.Shared.Providers
{
	public static class FactureMockProvider
	{
		public static FactureToPrint GetMockData()
		{
			int qty1 = 1; // Forfait = quantité 1
			int qty2 = 2;

			var emetteur = MockSharedData.GetEmetteur();
			var client = MockSharedData.GetClient();

			// The list is typed as the base DocumentLinePrint, so it can be passed to
			// BuildTableTva while each element keeps the invoice-specific fields such as Unite and
			// TauxRemise.
			var lignes = new List<DocumentLinePrint>
			{
				new FactureLigneToPrint
				{
					NumeroLigne = 1,
					ReferenceProduit = "DEV-FULLSTACK",
					DescomClear = "Développement module Report Designer (Forfait)",
					Quantite = qty1,
					Unite = "",
					PrixCatalogueHT = 2500.00m,
					PrixUnitaireHT = 2500.00m,
					TauxRemise = 0m,
					MontantHT = 2500.00m,
					TauxTva = 0.2m
				},
				new FactureLigneToPrint
				{
					NumeroLigne = 2,
					ReferenceProduit = "CONS-ARCH",
					DescomClear = "Audit architecture WebApi .NET",
					Quantite = qty2,
					Unite = "HUR",
					PrixCatalogueHT = 120.00m,
					PrixUnitaireHT = 120.00m,
					MontantHT = 240.00m,
					TauxTva = 0.2m
				},
				new FactureLigneToPrint
				{
					NumeroLigne = 3,
					ReferenceProduit = "LIV-DOC",
					DescomClear = "Frais d'expédition documentation technique",
					Quantite = qty1,
					Unite = "",
					PrixCatalogueHT = 15.50m,
					PrixUnitaireHT = 15.50m,
					MontantHT = 15.50m,
					TauxTva = 0.055m
				}
			};

			var tableauTva = MockSharedData.BuildTableTva(lignes);
			// 2500 + 240 + 15.50 = 2755.50, then minus the 100 discount gives 2655.50. TVA still
			// comes from the table built on line amounts, so the discount reduces HT only.
			var totalHTAvantRemise = lignes.Sum(l => l.MontantHT);
			var remiseGlobaleMontant = 100.00m;
			var totalHT = totalHTAvantRemise - remiseGlobaleMontant;
			var totalTVA = tableauTva.Sum(t => t.MontantTva);

			// The same client instance is used for Client and ClientLivre. RemiseGlobalePrct = 100
			// / 2755.50 × 100 = 3.629…, which rounds to 3.63.
			return new FactureToPrint
			{
				NumeroDocument = "FAC-2026-0042",
				Date = DateTime.Now,
				DateEcheance = DateTime.Now.AddDays(30),
				Devise = "EUR",
				Emetteur = emetteur,
				Client = client,
				ClientLivre = client,
				Lignes = lignes,
				TableauTva = tableauTva,
				TotalHTAvantRemise = totalHTAvantRemise,
				RemiseGlobaleMontant = remiseGlobaleMontant,
				RemiseGlobalePrct = Math.Round((remiseGlobaleMontant / totalHTAvantRemise) * 100, 2),
				TotalHT = totalHT,
				TotalTVA = totalTVA,
				TotalTTC = totalHT + totalTVA,
				NetAPayer = totalHT + totalTVA,
				Iban = "FR76 3000 6000 0102 3456 7890 123",
				Bic = "BARCFR2PXXXX",
				NomBanque = "BNP Paribas",
				ModePaiement = ModesReglement.Values[0].Item2,
				ConditionsReglement = "30 jours date de facture",
				ReferenceCommande = "BC-2026-0015"
			};
		}
	}
}
