/*
 * Unit tests for DocumentsCalculs. They check per-line totals built from price, quantity, discount
 * and VAT rate. They also check document totals with a VAT table by rate, a global discount and
 * the net amount to pay. The Line helper builds a line result directly, so document tests set
 * every amount themselves, with TTC always equal to HT plus VAT.
 */
using AlteRo.ERP.Shared.Providers;
using AlteRo.ERP.Shared.Tools;

namespace AlteRo.ERP.Tests.Shared;

public class DocumentCalculatorTests
{
    private static DocumentLineCalculsResult Line(decimal taux, decimal avantRemise, decimal ht, decimal tva) =>
        new() { TauxTVA = taux, TotalHTAvantRemise = avantRemise, TotalHT = ht, TotalTVA = tva, TotalTTC = ht + tva };

    [Theory]
    [InlineData(null, 10.0, 20.0)]
    [InlineData(2.0, null, 20.0)]
    [InlineData(2.0, 10.0, null)]
    public void Line_IsNull_WhenQuantityPriceOrRateIsMissing(double? quantite, double? prix, double? taux)
    {
        // Any one of quantity, price or rate being null makes the whole line null rather than
        // zero.
        Assert.Null(DocumentsCalculs.GetDocumentLineCalculs((decimal?)prix, null, (decimal?)quantite, null, (decimal?)taux));
    }

    [Fact]
    public void Line_ForcedUnitPrice_WinsOverCataloguePrice_AndSufficesAlone()
    {
        // The second argument overrides the first: 8 × 3 = 24, not 10 × 3. With the first argument
        // null, the second still gives 24.
        Assert.Equal(24m, DocumentsCalculs.GetDocumentLineCalculs(10m, 8m, 3m, null, 20m)!.TotalHTAvantRemise);
        Assert.Equal(24m, DocumentsCalculs.GetDocumentLineCalculs(null, 8m, 3m, null, 20m)!.TotalHTAvantRemise);
    }

    [Theory]
    [InlineData(20.0, 20.0)]
    [InlineData(1.0, 100.0)]
    public void Line_Rate_IsReadAsPercentageAboveOne_ElseAsRatio(double taux, double expectedTva)
    {
        // A rate above 1 is read as a percentage, so 20 gives 20% of 100 = 20. A rate of 1 is read
        // as a ratio, so 1 gives 100% = 100. TauxTVA keeps the value as it was passed.
        var r = DocumentsCalculs.GetDocumentLineCalculs(100m, null, 1m, null, (decimal)taux)!;

        Assert.Equal((decimal)taux, r.TauxTVA);
        Assert.Equal(100m, r.TotalHT);
        Assert.Equal((decimal)expectedTva, r.TotalTVA);
        Assert.Equal(100m + (decimal)expectedTva, r.TotalTTC);
    }

    [Fact]
    public void Line_AmountsAndVat_AreRoundedAwayFromZero()
    {
        // 0.245 rounds away from zero to 0.25. The VAT is 10% of 0.25 = 0.025, which rounds to
        // 0.03, and TTC is 0.28. Banker's rounding would give 0.24 and 0.02 instead.
        var r = DocumentsCalculs.GetDocumentLineCalculs(0.245m, null, 1m, null, 10m)!;

        Assert.Equal(0.25m, r.TotalHTAvantRemise);
        Assert.Equal(0.03m, r.TotalTVA);
        Assert.Equal(0.28m, r.TotalTTC);
    }

    [Theory]
    [InlineData(2.0, 25.005, 25.01, 12.51, 174.99)]
    [InlineData(0.0, 5.0, 5.0, null, -5.0)]
    [InlineData(2.0, 0.0, null, null, 200.0)]
    public void Line_Discount_IsRoundedAmountWithPercentage_SkippedWhenNotPositive(
        double quantite, double remise, double? expectedMontant, double? expectedPrct, double expectedHT)
    {
        // First row: 2 × 100 = 200, the discount rounds to 25.01, its share is 25.01 / 200 =
        // 12.505%, which becomes 12.51, and HT is 174.99. Second row: a base of 0 gives HT of −5
        // with no percentage. Third row: a discount of 0 is skipped.
        var r = DocumentsCalculs.GetDocumentLineCalculs(100m, null, (decimal)quantite, (decimal)remise, 20m)!;

        Assert.Equal((decimal?)expectedMontant, r.RemiseHTMontant);
        Assert.Equal((decimal?)expectedPrct, r.RemiseHTPrct);
        Assert.Equal((decimal)expectedHT, r.TotalHT);
        Assert.Equal(Math.Round((decimal)expectedHT * 0.2m, 2, MidpointRounding.AwayFromZero), r.TotalTVA);
    }

    [Fact]
    public void Document_WithNullLines_IsEmpty()
    {
        // A null line list gives zero totals and an empty VAT table instead of throwing.
        var res = DocumentsCalculs.GetDocumentCalculs(null!, 0m);

        Assert.Equal(0m, res.TotalTTC);
        Assert.Empty(res.TableauTva);
    }

    [Fact]
    public void Document_SumsRoundedLineAmounts_AndIgnoresNullLines()
    {
        var lines = new[]
        {
            DocumentsCalculs.GetDocumentLineCalculs(0.25m, null, 1m, null, 10m),
            DocumentsCalculs.GetDocumentLineCalculs(0.25m, null, null, null, 10m),
            DocumentsCalculs.GetDocumentLineCalculs(0.25m, null, 1m, null, 10m),
        };

        // The null middle line is skipped. VAT adds the rounded 0.03 of each line to get 0.06, not
        // 10% of 0.50, which would be 0.05.
        var res = DocumentsCalculs.GetDocumentCalculs(lines!, 0m);

        Assert.Equal(0.50m, res.TotalHT);
        Assert.Equal(0.06m, res.TotalTVA);
        Assert.Equal(0.56m, res.TotalTTC);
    }

    [Fact]
    public void Document_VatRecap_GroupsByStoredRate_SortedByRate_WithoutNonPositiveBases()
    {
        var lines = new[]
        {
            Line(20m, 100m, 100m, 20m),
            Line(5.5m, 50m, 50m, 2.75m),
            Line(10m, 0m, -5m, -0.5m),
            Line(20m, 10m, 10m, 2m),
            Line(0.2m, 10m, 10m, 2m),
        };

        // Both rate-20 lines merge into base 110 and VAT 22, while 0.2 stays a separate rate. The
        // −5 line is left out of the table but still counts in the totals: 165 HT and 26.25 VAT.
        var res = DocumentsCalculs.GetDocumentCalculs(lines, 0m);

        Assert.Equal(new[] { 0.2m, 5.5m, 20m }, res.TableauTva.Select(t => t.Taux));
        Assert.Equal(new[] { 10m, 50m, 110m }, res.TableauTva.Select(t => t.BaseHT));
        Assert.Equal(new[] { 2m, 2.75m, 22m }, res.TableauTva.Select(t => t.MontantTVA));
        Assert.Equal(165m, res.TotalHT);
        Assert.Equal(26.25m, res.TotalTVA);
    }

    [Theory]
    [InlineData(100.0, 99.99, null, null)]
    [InlineData(100.0, 87.5, 12.5, 12.5)]
    [InlineData(0.0, -5.0, 5.0, null)]
    public void Document_GlobalDiscount_ShownAboveOneCent(double avantRemise, double ht, double? expectedMontant, double? expectedPrct)
    {
        // The global discount is the before-discount total minus HT. A gap of 0.01 shows nothing,
        // 12.5 on 100 shows 12.5%, and a base of 0 shows the amount 5 with no percentage.
        var res = DocumentsCalculs.GetDocumentCalculs(new[] { Line(20m, (decimal)avantRemise, (decimal)ht, 0m) }, 0m);

        Assert.Equal((decimal?)expectedMontant, res.RemiseGlobaleMontant);
        Assert.Equal((decimal?)expectedPrct, res.RemiseGlobalePrct);
    }

    [Fact]
    public void Document_NetAPayer_IsTotalTtcMinusAlreadyPaid_AndCanBeNegative()
    {
        var lines = new[] { Line(20m, 100m, 100m, 20m) };

        // TTC here is 120, so 120 − 50 = 70, and overpaying by 150 gives −30.
        Assert.Equal(70m, DocumentsCalculs.GetDocumentCalculs(lines, 50m).NetAPayer);
        Assert.Equal(-30m, DocumentsCalculs.GetDocumentCalculs(lines, 150m).NetAPayer);
    }

    [Fact]
    public void SampleInvoice_VatTable_TakesEveryRateAsAFraction()
    {
        // The sample invoice lists its rates as fractions, 0.055 and 0.2, sorted ascending.
        var facture = FactureMockProvider.GetMockData();

        Assert.Equal(new[] { 0.055m, 0.2m }, facture.TableauTva.Select(t => t.Taux));
        Assert.Equal(548.85m, facture.TotalTVA);
    }
}
