/*
 * Builds a fixed credit-note sample for print previews: one line with negative prices and amounts,
 * a VAT table from MockSharedData.BuildTableTva, and totals summed from that line and table, so
 * every total comes out negative.
 */
using AlteRo.ERP.Shared.Model.ToPrint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlteRo.ERP.Shared.Providers
{
	public static class AvoirMockProvider
	{
		public static AvoirToPrint GetMockData()
		{
			// MontantHT below is typed as a literal (2 × -120 = -240) and does not follow this
			// variable; change both together.
			int quantiteReelle = 2;

			var lignes = new List<DocumentLinePrint>
			{
				new DocumentLinePrint
				{
					NumeroLigne = 1,
					ReferenceProduit = "CONS-ARCH",
					DescomClear = "Avoir sur : Audit architecture WebApi .NET",
					Quantite = quantiteReelle,
					UniteMesure = "HUR",
					PrixUnitaireHT = -120.00m,
					PrixCatalogueHT = -120.00m,
					MontantHT = -240.00m,
					TauxTva = 0.2m
				}
			};

			// TVA total is read from the per-rate table rather than computed per line, so it
			// follows whatever rounding BuildTableTva applies.
			var tableauTva = MockSharedData.BuildTableTva(lignes);
			var totalHT = lignes.Sum(l => l.MontantHT);
			var totalTVA = tableauTva.Sum(t => t.MontantTva);

			return new AvoirToPrint
			{
				NumeroDocument = "AVO-2026-0003",
				Date = DateTime.Now,
				Devise = "EUR",
				Emetteur = MockSharedData.GetEmetteur(),
				Client = MockSharedData.GetClient(),
				Objet = "Avoir suite à annulation partielle de prestation",
				NumeroFactureOrigine = "FAC-2026-0042",
				DateFactureOrigine = DateTime.Now.AddDays(-15),
				MotifAvoir = "Annulation partielle de la prestation d'audit",
				Lignes = lignes,
				TableauTva = tableauTva,
				TotalHT = totalHT,
				TotalTVA = totalTVA,
				TotalTTC = totalHT + totalTVA,
				NetAPayer = totalHT + totalTVA,
				Iban = "FR76 3000 6000 0102 3456 7890 123",
				Bic = "BARCFR2PXXXX",
				ModePaiement = "30",
				ConditionsRemboursement = "Remboursement par virement sous 15 jours."
			};
		}
	}
}
