/*
 * Builds fixed print objects used by RelanceMockProvider: an issuing company, a client, two
 * service lines, and a VAT table derived from any list of lines.
 */
using AlteRo.ERP.Shared.Model.ToPrint;

namespace AlteRo.ERP.Shared.Providers
{

    /// <summary>
    /// Each getter is expression-bodied and returns a new object per call, so a caller can change
    /// what it gets without affecting later calls. BuildTableTva skips lines with no rate, groups
    /// the rest by rate in ascending order, sums MontantHT into BaseHT and computes tax once per
    /// group, rounding half away from zero to two places; every group gets category S whatever its
    /// rate. The two service lines, both at 0.2, give one row: base 4300 and tax 860.00.
    /// </summary>
    internal static class MockSharedData
    {

        // ── FOURNISSEUR (statique pour toutes les formes) ─────────────────────
        internal static CompanyToPrint GetEmetteur() => new CompanyToPrint
        {
            RaisonSociale = "DEV ARCHITECT SOLUTIONS",
            FormeJuridique = "SAS",
            CapitalSocial = 10_000,
            Siret = "12345678901234",
            NumeroTvaIntra = "FR12345678901",
            CodeAPE = "6201Z",
            RcsVille = "PARIS",
            RmNumero = "123456789 RM 75",
            Adresse = "12 Rue de l'Innovation",
            CodePostal = "75001",
            Ville = "PARIS",
            CodePays = "FR",
            Telephone = "01 23 45 67 89",
            Email = "contact@fournisseur-demo.example",
            SiteWeb = "www.fournisseur-demo.example",
            AssuranceDecennaleCompagnie = "AXA Assurances",
            AssuranceDecennalePolice = "DEC-987654321",
            AssuranceDecennaleCouverture = "France métropolitaine",
            CouleurPrimaire = "#1A6BB5",
        };

        // ── CLIENT (partagé) ──────────────────────────────────────────────────
        internal static ClientInfoToPrint GetClient() => new ClientInfoToPrint
        {
            RaisonSociale = "CLIENT LOGISTIQUE SAS",
            FormeJuridique = "SAS",
            CodeClient = "CLI-2026-001",
            Siret = "98765432100015",
            VatNumber = "FR98765432100",
            Address1 = "45 Avenue des Entrepreneurs",
            Address2 = "Bâtiment B – ZI Nord",
            ZipCode = "33000",
            City = "BORDEAUX",
            CodePays = "FR",
            NomContact = "Marie Dupont",
            Email = "m.dupont@client-demo.example",
            Telephone = "05 56 12 34 56",
        };

        // ── LIGNES SERVICE (partagées) ────────────────────────────────────────
        internal static List<DocumentLinePrint> GetLignesService() => new()
        {
        new DocumentLinePrint
        {
            // Amounts are written in, not computed, and match quantity times price: 3 × 800 = 2400
            // and 2 × 950 = 1900. TauxTva is a fraction, so 0.2 means twenty percent.
            NumeroLigne         = 1,
            ReferenceProduit    = "PRESTA-AUDIT",
            DescomClear         = "Audit et conseil en organisation",
            Quantite            = 3,
            UniteMesure         = "DAY",
            PrixCatalogueHT     = 800m,
            PrixUnitaireHT      = 800m,
            MontantHT           = 2400m,
            TauxTva             = 0.2m,
        },
        new DocumentLinePrint
        {
            NumeroLigne         = 2,
            ReferenceProduit    = "FORM-WPF",
            DescomClear         = "Formation WPF & MVVM (2 jours)",
            Quantite            = 2,
            UniteMesure         = "DAY",
            PrixCatalogueHT     = 950m,
            PrixUnitaireHT      = 950m,
            MontantHT           = 1900m,
            TauxTva             = 0.2m,
        }
    };

        // ── TABLEAU TVA ───────────────────────────────────────────────────────
        internal static List<TvaRecap> BuildTableTva(List<DocumentLinePrint> lignes) => lignes
            .Where(l => l.TauxTva.HasValue)
            .GroupBy(l => l.TauxTva!.Value)
            .Select(g => new TvaRecap
            {
                Taux = g.Key,
                CodeCategorie = "S",
                BaseHT = g.Sum(l => l.MontantHT),
                MontantTva = Math.Round(
                            g.Sum(l => l.MontantHT * g.Key), 2, MidpointRounding.AwayFromZero)
            })
            .OrderBy(t => t.Taux)
            .ToList();

    }
}
