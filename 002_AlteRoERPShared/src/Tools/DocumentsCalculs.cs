/*
 * Computes line and document money totals. Each line result carries its raw VAT rate.
 * GetDocumentCalculs adds those results into totals, groups them into a per-rate VAT recap and
 * works out the global discount and net amount due.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlteRo.ERP.Shared.Tools
{
	public static class DocumentsCalculs
	{
		public static DocumentLineCalculsResult GetDocumentLineCalculs(
			decimal? prixUnitaire,
			decimal? prixUnitaireForce,
			decimal? quante,
			decimal? montantRemise,
			decimal? tauxTva)
		{
			// Without a quantity, any price or a VAT rate the line cannot be priced, and the
			// caller gets null.
			if (!quante.HasValue || (!prixUnitaire.HasValue && !prixUnitaireForce.HasValue) || !tauxTva.HasValue)
				return null;

			var r = new DocumentLineCalculsResult();

			var q = quante.Value;
			var pu = prixUnitaireForce ?? prixUnitaire!.Value;
			var tva = tauxTva.Value;
			// Rates above 1 are read as percentages (20 → 0.2); r.TauxTVA keeps the raw value, so
			// 20 and 0.2 form separate groups later.
			var tvaRatio = tva > 1m ? tva / 100m : tva;

			r.TauxTVA = tva;
			r.TotalHTAvantRemise = Math.Round(q * pu, 2, MidpointRounding.AwayFromZero);

			// A discount of zero or less is ignored. Example: 3 × 19.99 = 59.97 with a discount of
			// 5 gives 8.34 %, HT 54.97, TVA 10.99 and TTC 65.96.
			if (montantRemise.HasValue && montantRemise.Value > 0)
			{
				r.RemiseHTMontant = Math.Round(montantRemise.Value, 2, MidpointRounding.AwayFromZero);
				if (r.TotalHTAvantRemise != 0)
					r.RemiseHTPrct = Math.Round(r.RemiseHTMontant.Value / r.TotalHTAvantRemise * 100m, 2, MidpointRounding.AwayFromZero);
			}

			r.TotalHT = r.TotalHTAvantRemise - (r.RemiseHTMontant ?? 0m);
			r.TotalTVA = Math.Round(r.TotalHT * tvaRatio, 2, MidpointRounding.AwayFromZero);
			r.TotalTTC = r.TotalHT + r.TotalTVA;

			return r;
		}

		public static DocumentCalculsResult GetDocumentCalculs(
			IEnumerable<DocumentLineCalculsResult> lines,
			decimal montantDejaPaye)
		{
			var res = new DocumentCalculsResult();
			if (lines == null)
				return res;

			// Null entries are skipped so that a line refused above does not break the sums.
			var list = lines.Where(l => l != null).Select(l => l!).ToList();

			foreach (var line in list)
			{
				res.TotalHTAvantRemise += line.TotalHTAvantRemise;
				res.TotalHT += line.TotalHT;
				res.TotalTVA += line.TotalTVA;
			}

			// Rates whose net HT is zero or negative are left out of the recap, though their
			// amounts still count in the totals.
			res.TableauTva = list
				.GroupBy(l => l.TauxTVA)
				.Select(g => new DocumentTVARecap
				{
					Taux = g.Key,
					BaseHT = g.Sum(l => l.TotalHT),
					MontantTVA = g.Sum(l => l.TotalTVA)
				})
				.OrderBy(t => t.Taux)
				.Where(o => o.BaseHT > 0)
				.ToList();

			// Differences of a cent or less are treated as rounding noise, not as a discount.
			var totalRemise = res.TotalHTAvantRemise - res.TotalHT;
			if (totalRemise > 0.01m)
			{
				res.RemiseGlobaleMontant = Math.Round(totalRemise, 2, MidpointRounding.AwayFromZero);
				if (res.TotalHTAvantRemise != 0)
					res.RemiseGlobalePrct = Math.Round(res.RemiseGlobaleMontant.Value / res.TotalHTAvantRemise * 100m, 2, MidpointRounding.AwayFromZero);
			}

			res.TotalTTC = res.TotalHT + res.TotalTVA;
			// The net amount goes negative when the amount already paid exceeds TTC.
			res.NetAPayer = res.TotalTTC - montantDejaPaye;

			return res;
		}
	}
}
