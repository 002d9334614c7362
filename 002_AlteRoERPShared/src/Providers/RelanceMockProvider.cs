/*
 * Builds a payment reminder print object with two overdue invoices, the issuer and client from
 * MockSharedData, a total owed, bank details and reminder texts, with number and wording driven by
 * the reminder level.
 */
using AlteRo.ERP.Shared.Model.ToPrint;

namespace AlteRo.ERP.Shared.Providers
{
    public static class RelanceMockProvider
    {

        /// <summary>
        /// The level is appended to a literal prefix without padding, so level 1 ends in 0001 and
        /// level 12 in 00012; a level of 3 or more adds the court notice, lower levels leave it
        /// null.
        /// </summary>
        public static RelanceToPrint GetMockData(int niveau = 1)
        {
            // Invoice dates are relative to DateTime.Now, so each call yields different dates,
            // while JoursRetard is written in to match the due date offsets of 30 and 15 days.
            var factures = new List<FactureRelancee>
            {
            new FactureRelancee
            {
                NumeroFacture      = "FAC-2026-0035",
                DateFacture        = DateTime.Now.AddDays(-60),
                DateEcheance       = DateTime.Now.AddDays(-30),
                MontantOriginalTTC = 3528.00m,
                MontantDu          = 3528.00m,
                JoursRetard        = 30
            },
            new FactureRelancee
            {
                NumeroFacture      = "FAC-2026-0038",
                DateFacture        = DateTime.Now.AddDays(-45),
                DateEcheance       = DateTime.Now.AddDays(-15),
                MontantOriginalTTC = 1140.00m,
                MontantDu          = 1140.00m,
                JoursRetard        = 15
            }
        };

            // 3528.00 + 1140.00 = 4668.00, reused for HT, TTC and net payable, with tax set to
            // zero.
            var totalDu = factures.Sum(f => f.MontantDu);

            // The :C format in the intro text uses the current culture's currency rather than
            // Devise, so under a non-euro culture the amount shows another symbol.
            return new RelanceToPrint
            {
                NumeroDocument = $"REL-2026-000{niveau}",
                Date = DateTime.Now,
                Devise = "EUR",
                Emetteur = MockSharedData.GetEmetteur(),
                Client = MockSharedData.GetClient(),
                NumeroRelance = niveau,

                FacturesImpayees = factures,
                TotalHT = totalDu,
                TotalTVA = 0m,
                TotalTTC = totalDu,
                NetAPayer = totalDu,
                DateLimitePaiement = DateTime.Now.AddDays(15),

                Iban = "FR76 3000 6000 0102 3456 7890 123",
                Bic = "BARCFR2PXXXX",
                NomBanque = "BNP Paribas",

                TexteIntroductif =
                    $"Sauf erreur ou omission de notre part, nous constatons que les factures " +
                    $"ci-dessous demeurent impayées à ce jour, pour un montant total de {totalDu:C}.",

                TexteConclusion =
                    "Dans l'attente de votre règlement, nous restons à votre disposition " +
                    "pour tout renseignement complémentaire.",

                MentionTribunal = niveau >= 3
                    ? "À défaut de règlement dans le délai imparti, nous nous réserverons le droit " +
                      "de saisir le Tribunal de Commerce compétent sans autre formalité et de réclamer " +
                      "le remboursement de l'intégralité des frais engagés."
                    : null,

                MentionsLegales =
                    "Pénalités de retard : 3 fois le taux légal. " +
                    "Indemnité forfaitaire : 40 € (Art. L441-10 C. com.)."
            };
        }

    }
}
