/*
 * Runs the quote, invoice, payment, reminder and accounting-export workflows end to end through
 * IERPService on the shared server. Each test checks both the results returned and what the search
 * endpoints list afterwards. Each test creates its own records under a Guid-suffixed text and
 * searches by that text, so tests sharing one database do not see each other's rows. NewQuote and
 * NewInvoice build documents whose totals are already worked out. PdfText checks that report bytes
 * begin as a PDF and hands them back as text, so tests can search them for expected phrases.
 */
using System.Globalization;
using System.Text;
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Tests.Api;

[Collection("Api")]
public class DocumentTests(ApiFixture api)
{
    private const int C = ApiFixture.CompanyId;
    private IERPService Service => api.Service;
    /// <summary>
    /// Read once per run; generated numbers are expected to begin with a prefix followed by this
    /// year, as in "DE2025-".
    /// </summary>
    private static readonly int Year = DateTime.Today.Year;

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    private static string Unique(string prefix) => $"{prefix} {Guid.NewGuid():N}";

    private static string PdfText(byte[]? data)
    {
        Assert.NotNull(data);
        // Latin-1 maps each byte to one character, so any byte array decodes without error and the
        // ASCII text inside the PDF can be matched.
        string text = Encoding.Latin1.GetString(data);
        Assert.StartsWith("%PDF-", text);
        return text;
    }

    /// <summary>
    /// One line of 2 × 100 = 200 HT; at a 0.2 rate that adds 40 of VAT, giving 240 TTC, and these
    /// match the totals set on the quote.
    /// </summary>
    private static BDevisToEdit NewQuote(string objet, int? entityId = null) => new()
    {
        CompanyId = C, Objet = objet, DateDevis = DateTime.Today, SellerUserId = 1,
        EntityId_Contractant = entityId, EntityEntete_Contractant = "Client comptoir\n1 place du Marché",
        TotalHT = 200, TotalTVA = 40, TotalTTC = 240,
        Lignes = [new() { LineIndex = 1, DescomClear = "Pompe a chaleur", TauxTva = 0.2m, PrixUnitaireHT = 100, Quantite = 2 }]
    };

    /// <summary>An invoice of 100 HT / 120 TTC, due 40 days ago.</summary>
    private static BFactureToEdit NewInvoice(string client) => new()
    {
        CompanyId = C, DocumentType = 2, EntityEntete = client, DateDocument = DateTime.Today, DateEcheance = DateTime.Today.AddDays(-40),
        TotalHT = 100, TotalTVA = 20, TotalTTC = 120, NetAPayer = 120,
        Lignes = [new() { LineIndex = 1, DescomClear = "Entretien annuel", TauxTva = 0.2m, PrixUnitaireHT = 100, Quantite = 1 }]
    };

    /// <summary>
    /// The invoice is generated without being saved first, so its new id is read back from
    /// SavedItemId.
    /// </summary>
    private async Task<(int Id, string Number)> GenerateInvoice()
    {
        var generated = await Service.Facture_GenerateAsync(NewInvoice(Unique("Client")));
        Assert.True(generated.IsSuccess, generated.ErrorMessage);
        return (generated.Data!.SavedItemId!.Value, generated.Data.NewFactureNumber);
    }

    /// <summary>
    /// With isExported left null, the request carries no value for that filter.
    /// </summary>
    private async Task<List<FactureToList>> FindInvoices(string number, bool? isExported = null)
        => (await Service.Facture_SearchAsync(new() { CompanyId = C, SearchTerm = number, IsExported = isExported })).Data!.Items;

    [Fact]
    public async Task Quote_IsSavedWithItsLinesAndListedWithItsClientAndSeller()
    {
        string objet = Unique("Devis");
        // The entity's main invoicing address is in Lyon, and the list row below is expected to
        // show that city.
        var entity = await Service.Entity_EditAsync(new BEntityToEdit { CompanyId = C, Name = "Chauffage Martin", Addresses = [new() { City = "Lyon", IsMainInvoicing = true }] });
        var saved = await Service.Devis_EditAsync(NewQuote(objet, entity.Data));
        Assert.True(saved.IsSuccess, saved.ErrorMessage);

        var devis = (await Service.Devis_GetForEditAsync(saved.Data!.Value)).Data!;
        Assert.Equal((objet, StatutDevis.Brouillon), (devis.Objet, devis.Statut));
        // A saved quote stays a numberless draft until it is generated.
        Assert.Null(devis.NumeroDevis);
        var line = Assert.Single(devis.Lignes);
        // The line is linked to the saved quote, and its amounts come to 2 × 100 = 200 HT and 200
        // × 1.2 = 240 TTC.
        Assert.Equal((saved.Data, 200m, 240m), (line.DevisId, line.MontantHT, line.MontantTTC));

        var row = Assert.Single((await Service.Devis_SearchAsync(new() { CompanyId = C, SearchTerm = objet })).Data!.Items);
        Assert.Equal(("Chauffage Martin", "Lyon", "Admin AlteRo", 240m), (row.EntityName, row.EntityCity, row.SellerUserDisplay, row.TotalTTC));
    }

    [Fact]
    public async Task QuoteStatus_IsPersistedAndFiltersTheSearch()
    {
        string objet = Unique("Devis");
        int id = (await Service.Devis_EditAsync(NewQuote(objet))).Data!.Value;
        var date = new DateTime(2025, 3, 14);

        Assert.True((await Service.Devis_SetStatutAsync(id, StatutDevis.Accepte, date)).Data);

        var devis = (await Service.Devis_GetForEditAsync(id)).Data!;
        Assert.Equal((StatutDevis.Accepte, (DateTime?)date), (devis.Statut, devis.StatutDate));
        async Task<int> Count(DevisSearchRequest request) => (await Service.Devis_SearchAsync(request)).Data!.TotalItemsCount;
        // A status list that includes Accepte matches the quote; a single-status filter on
        // Brouillon no longer matches once the status has changed.
        Assert.Equal(1, await Count(new() { CompanyId = C, SearchTerm = objet, StatutList = [StatutDevis.Accepte, StatutDevis.Perdu] }));
        Assert.Equal(0, await Count(new() { CompanyId = C, SearchTerm = objet, Statut = (short)StatutDevis.Brouillon }));
    }

    [Fact]
    public async Task QuoteGenerate_NumbersTheQuoteFromItsNumberingAndLocksIt()
    {
        var quote = NewQuote(Unique("Devis"));
        // The quote is saved first so that Generate works on the stored record and returns the
        // same id.
        quote.Id = (await Service.Devis_EditAsync(quote)).Data;
        var first = (await Service.Devis_GenerateAsync(quote)).Data!;

        Assert.StartsWith($"DE{Year}-", first.NewDevisNumber);
        Assert.Equal(quote.Id, first.SavedItemId);
        Assert.Contains($"Devis {first.NewDevisNumber}", PdfText(first.OriginalReportData));

        var devis = (await Service.Devis_GetForEditAsync(quote.Id!.Value)).Data!;
        Assert.Equal((first.NewDevisNumber, StatutDevis.Envoye), (devis.NumeroDevis, devis.Statut));
        // A quote that already has a number cannot be generated again (status 400), and once it
        // has a number its delete reports InUse.
        Assert.Equal(400, (await Service.Devis_GenerateAsync(devis)).StatusCode);
        Assert.Equal(DeleteResult.InUse, (await Service.Devis_DeleteAsync(quote.Id.Value)).Data);
    }

    [Fact]
    public async Task QuotePreview_RendersTheUnsavedQuote()
    {
        var quote = NewQuote(Unique("Devis"));

        var preview = await Service.Devis_PrintPreviewAsync(quote);

        string text = PdfText(preview.Data?.ReportData);
        // The preview writes amounts with comma decimals and "EUR". The search below checks that
        // previewing stored nothing.
        Assert.Contains("Pompe a chaleur : 2 x 100,00 EUR = 200,00 EUR", text);
        Assert.Contains(quote.Objet!, text);
        Assert.Contains("Total TTC : 240,00 EUR", text);
        Assert.Equal(0, (await Service.Devis_SearchAsync(new() { CompanyId = C, SearchTerm = quote.Objet })).Data!.TotalItemsCount);
    }

    [Fact]
    public async Task InvoiceGenerate_NumbersItAndAttachesItsPdfUnderItsNumber()
    {
        var invoice = NewInvoice(Unique("Client"));
        invoice.Id = (await Service.Facture_EditAsync(invoice)).Data;

        var generated = (await Service.Facture_GenerateAsync(invoice)).Data!;

        Assert.StartsWith($"FA{Year}-", generated.NewFactureNumber);
        var stored = (await Service.Facture_GetForEditAsync(invoice.Id!.Value)).Data!;
        Assert.Equal(generated.NewFactureNumber, stored.NumeroDocument);
        Assert.Equal(StatutFacture.Envoye, stored.Statut);
        // The PDF is attached under the new number, and downloading it gives back exactly the
        // bytes returned at generation.
        var pdf = Assert.Single(stored.Attachments, a => a.Name == $"{generated.NewFactureNumber}.pdf");
        Assert.Equal(generated.OriginalReportData, (await Service.AppFile_DownloadByIdAsync(pdf.AppFileId)).Data);
        Assert.Equal(DeleteResult.InUse, (await Service.Facture_DeleteAsync(invoice.Id.Value)).Data);
    }

    [Fact]
    public async Task Payment_SettlesTheInvoiceAndShowsInItsListTotals()
    {
        var (id, number) = await GenerateInvoice();
        var date = new DateTime(2025, 5, 2);
        // A partial payment of 50 against the 120 TTC invoice.
        var paid = await Service.Reglement_EditAsync(new BReglementToEdit { CompanyId = C, FactureId = id, Montant = 50, DateReglement = date, Reference = "VIR-1" });
        Assert.True(paid.IsSuccess, paid.ErrorMessage);

        var row = Assert.Single(await FindInvoices(number));
        // Left to pay: 120 - 50 = 70, so the invoice is partly paid.
        Assert.Equal<(decimal?, DateTime?, decimal, StatutFacture)>((50m, date, 70m, StatutFacture.PartiellemendPayee),
            (row.Reglement_MontantTotal, row.Reglement_LastDate, row.NetAPayer, row.Statut));
        var payment = Assert.Single((await Service.Reglement_SearchAsync(new() { CompanyId = C, FactureId = id })).Data!.Items);
        Assert.Equal(("VIR-1", number), (payment.Reference, payment.FactureNumero));

        // The remaining 70 brings the total paid to 120, so the invoice is paid. Deleting that
        // payment puts it back at 50 paid and partly paid.
        var rest = await Service.Reglement_EditAsync(new BReglementToEdit { CompanyId = C, FactureId = id, Montant = 70 });
        Assert.Equal(StatutFacture.Payee, (await Service.Facture_GetForEditAsync(id)).Data!.Statut);
        Assert.Equal(DeleteResult.Success, (await Service.Reglement_DeleteAsync(rest.Data!.Value)).Data);
        var invoice = (await Service.Facture_GetForEditAsync(id)).Data!;
        Assert.Equal((50m, StatutFacture.PartiellemendPayee), (invoice.MontantDejaPaye, invoice.Statut!.Value));
    }

    [Fact]
    public async Task Reminder_AppliesTheDueLevelWithItsPdfThenTheNextLevelFollows()
    {
        var (id, number) = await GenerateInvoice();
        var levels = (await Service.RelanceParametres_GetAllAsync()).Data!;
        // As the invoice list's "Relancer" does: the level due is built, saved, and its letter is the latest.
        async Task<BRelanceToEdit> Remind(int level)
        {
            // The list row must show the level being applied as the one now due.
            Assert.Equal(level, Assert.Single(await FindInvoices(number)).DunningLevelToApply);
            var relance = (await Service.Relance_GetForEditAsync(id, levels.First(l => l.Niveau == level).Id!.Value)).Data!;
            Assert.True((await Service.Relance_EditAsync(relance)).IsSuccess);
            // The reminder just saved is taken as the one with the latest send date.
            return (await Service.Relance_SearchByFactureAsync(id)).Data!.OrderByDescending(r => r.DateEnvoi).First();
        }

        var first = await Remind(1);
        Assert.Equal(DateTime.Today, first.DateEnvoi!.Value.Date);
        Assert.Contains(number, PdfText((await Service.AppFile_DownloadByIdAsync(first.AppFileId!.Value)).Data));
        // The list row shows the last reminder as "dd/MM/yyyy - Niv. n - label".
        Assert.Equal($"{DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)} - Niv. 1 - Relance amiable", Assert.Single(await FindInvoices(number)).LastDunningInfo);

        Assert.Contains("Niveau 2", PdfText((await Service.AppFile_DownloadByIdAsync((await Remind(2)).AppFileId!.Value)).Data));
        var row = Assert.Single(await FindInvoices(number));
        Assert.EndsWith("Niv. 2 - Deuxième relance", row.LastDunningInfo);
        // Once level 2 has been applied, the row shows no further level as due.
        Assert.Null(row.DunningLevelToApply);
    }

    [Fact]
    public async Task Export_StampsTheInvoicesListsTheirPdfsAndItsDeleteUnstampsThem()
    {
        var (id, number) = await GenerateInvoice();

        var exported = await Service.ExportCompta_ExportFacturesAsync(new() { CompanyId = C, FactureIds = [id] });

        Assert.True(exported.IsSuccess, exported.ErrorMessage);
        int exportId = exported.Data!.Value;
        // Export stamps the invoice with the export's id, so a search with the exported filter
        // finds it.
        Assert.Equal(exportId, Assert.Single(await FindInvoices(number, isExported: true)).ExportId);
        var document = Assert.Single((await Service.ExportCompta_GetDocumentsAsync(exportId)).Data!);
        Assert.Equal((id, number, ".pdf"), (document.FactureId, document.NumeroDocument, document.Extension));
        Assert.Contains(number, Assert.Single((await Service.ExportCompta_SearchAsync(new() { CompanyId = C })).Data!.Items, e => e.Id == exportId).Contenu);
        // An invoice that is already exported cannot go into a second export (status 400).
        Assert.Equal(400, (await Service.ExportCompta_ExportFacturesAsync(new() { CompanyId = C, FactureIds = [id] })).StatusCode);

        Assert.Equal(DeleteResult.Success, (await Service.ExportCompta_DeleteAsync(exportId)).Data);
        // Deleting the export clears the stamp: the invoice now matches the non-exported filter
        // and not the exported one.
        Assert.Empty(await FindInvoices(number, isExported: true));
        Assert.Single(await FindInvoices(number, isExported: false));
    }
}
