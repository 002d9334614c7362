/*
 * Builds a fixed maintenance-contract sample for print previews. Two priced lines feed
 * MockSharedData.BuildTableTva and the HT and TVA sums, and the contract clauses are numbered 1 to
 * 4. Emitter and client come from MockSharedData. Dates use the current clock, so DateFin is one
 * year after DateDebut. Every other field, including the periodic amount, is a literal.
 */
using AlteRo.ERP.Shared.Model.ToPrint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlteRo.ERP.Shared.Providers
{
	public static class ContratMockProvider
	{
		public static ContratToPrint GetMockData()
		{
			// Each line's MontantHT is a literal: 12 × 500 = 6000 and 1 × 1800 = 1800. Changing a
			// quantity or price here does not update the amount.
			int qty1 = 12;
			int qty2 = 1;

			var lignes = new List<DocumentLinePrint>
			{
				new DocumentLinePrint
				{
					NumeroLigne = 1,
					ReferenceProduit = "MAINT-ANNUEL",
					DescomClear = "Maintenance applicative annuelle – ERP AlteRo",
					Quantite = qty1,
					UniteMesure = "MON",
					PrixUnitaireHT = 500.00m,
					PrixCatalogueHT = 500.00m,
					MontantHT = 6000.00m,
					TauxTva = 0.2m
				},
				new DocumentLinePrint
				{
					NumeroLigne = 2,
					ReferenceProduit = "SUPPORT-ILLIMITE",
					DescomClear = "Support technique illimité (heures ouvrées)",
					Quantite = qty2,
					UniteMesure = "",
					PrixUnitaireHT = 1800.00m,
					PrixCatalogueHT = 1800.00m,
					MontantHT = 1800.00m,
					TauxTva = 0.2m
				}
			};

			// HT sums to 6000 + 1800 = 7800; TVA is summed from the per-rate table instead of from
			// the lines.
			var tableauTva = MockSharedData.BuildTableTva(lignes);
			var totalHT = lignes.Sum(l => l.MontantHT);
			var totalTVA = tableauTva.Sum(t => t.MontantTva);

			// NumeroArticle values are set by hand and must stay in sequence if clauses are
			// inserted.
			var clauses = new List<ContratClause>
			{
				new ContratClause { NumeroArticle = 1, TitreArticle = "Objet du contrat", ContenuArticle = "Le présent contrat a pour objet de définir les conditions dans lesquelles le prestataire fournit des services de maintenance et de support au client." },
				new ContratClause { NumeroArticle = 2, TitreArticle = "Durée et renouvellement", ContenuArticle = "Le contrat est conclu pour une durée de 12 mois à compter de la date de signature. Il se renouvelle tacitement par périodes d'un an." },
				new ContratClause { NumeroArticle = 3, TitreArticle = "Obligations du prestataire", ContenuArticle = "Le prestataire s'engage à fournir les services décrits en Annexe I, à maintenir la confidentialité des informations du client et à respecter les délais d'intervention convenus." },
				new ContratClause { NumeroArticle = 4, TitreArticle = "Responsabilité", ContenuArticle = "La responsabilité du prestataire est limitée au montant annuel du contrat. Le prestataire ne saurait être tenu responsable des préjudices indirects." }
			};

			// MontantPeriodique 650 equals 7800 / 12 with Periodicite "Mensuelle", but it is a
			// literal and does not follow edits to the lines.
			return new ContratToPrint
			{
				NumeroDocument = "CTR-2026-0007",
				Date = DateTime.Now,
				Devise = "EUR",
				Emetteur = MockSharedData.GetEmetteur(),
				Client = MockSharedData.GetClient(),
				Objet = "Contrat de maintenance et support applicatif",
				DateDebut = DateTime.Now,
				DateFin = DateTime.Now.AddYears(1),
				Duree = "12 mois",
				EstTaciteReconduction = true,
				ConditionsTaciteReconduction = "Reconduction tacite par périodes d'1 an, sauf résiliation.",
				PreavisResiliation = "3 mois",
				ConditionsResiliation = "Résiliation par lettre recommandée avec AR.",
				Periodicite = "Mensuelle",
				MontantPeriodique = 650.00m,
				Lignes = lignes,
				TableauTva = tableauTva,
				TotalHT = totalHT,
				TotalTVA = totalTVA,
				TotalTTC = totalHT + totalTVA,
				NetAPayer = totalHT + totalTVA,
				VilleSignature = "Paris",
				Clauses = clauses,
				MentionsLegales = "Contrat soumis au droit français. Tribunal compétent en cas de litige : Tribunal de Commerce de Paris."
			};
		}
	}
}
