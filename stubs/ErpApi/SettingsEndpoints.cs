// Stand-in for the ERP API server: the settings routes (companies, EBP settings, report templates, numberings, bank accounts, VAT rates).
using System.Globalization;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared.Extensions;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Api;

/// <summary>A company's report template for one document type (one row per company and type).</summary>
public class CompanyReportRow : AppCompanyReportToEdit
{
    public int Id { get; set; }
}

public static partial class SettingsEndpoints
{
    public static void Map(WebApplication app)
    {
        MapCompanies(app);
        MapCompanyReports(app);
        MapNumberings(app);
        MapRibs(app);
        MapVats(app);
        MapUsers(app);
        MapUserGroups(app);
    }

    private static void MapCompanies(WebApplication app)
    {
        app.MapPost("/company/companiessearch", (CompanySearchRequest request, Store store) =>
            ErpApiServer.Page<CompanySearchResponse, AppCompanyToList>(request,
                store.Of<AppCompanyToEdit>().All().Where(c => request.IsActive == null || c.IsActive == request.IsActive).OrderBy(c => c.CompanyName)
                    .Select(c => new AppCompanyToList { Id = c.Id!.Value, CompanyName = c.CompanyName, IsActive = c.IsActive }),
                c => [c.CompanyName]));

        app.MapGet("/company/companygetforedit", (int companyId, Store store) =>
            store.Of<AppCompanyToEdit>().Get(companyId) is { } company ? Results.Ok(company) : ErpApiServer.NotFound("Société introuvable."));

        // A new company gets one numbering per document type, so its numbering screen has something to edit.
        app.MapPost("/company/companyedit", (AppCompanyToEdit company, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(company.CompanyName)) return ErpApiServer.BadRequest("La raison sociale est obligatoire.");
            company.Siret = string.IsNullOrWhiteSpace(company.Siret) ? null : company.Siret.Replace(" ", "");
            bool isNew = company.Id is null or <= 0;
            if (!isNew && store.Of<AppCompanyToEdit>().Get(company.Id!.Value) == null) return ErpApiServer.NotFound("Société introuvable.");
            int id = store.Of<AppCompanyToEdit>().Save(company);
            if (isNew)
                foreach (var (type, label) in DocumentType_GetAll())
                    store.Of<AppNumberingToEdit>().Save(new AppNumberingToEdit
                    {
                        Title = label, DocumentType = (short)type, CounterInitialisationMode = (short)CounterInitialisationMode.CalendarYear,
                        NumberFormat = label[..2].ToUpperInvariant() + "[A4]-[N5]", IsActive = true, AppCompanyId = id
                    });
            return Results.Ok(id);
        });

        // Refused while users belong to the company or records of it exist; its own settings go with it.
        app.MapPost("/company/companydelete", (DeleteRequest request, Store store) =>
        {
            int id = request.Id;
            if (store.Of<AppCompanyToEdit>().Get(id) == null) return Results.Ok(DeleteResult.NotFound);
            if (Members(store).Any(m => m.CompanyId == id)
                || Any<EntityToEdit>(store, e => e.CompanyId == id) || Any<ArticleToEdit>(store, a => a.CompanyId == id)
                || Any<ArticleFamilyToEdit>(store, f => f.CompanyId == id) || Any<DealToEdit>(store, d => d.CompanyId == id)
                || Any<DevisToEdit>(store, d => d.CompanyId == id) || Any<FactureToEdit>(store, f => f.CompanyId == id)
                || Any<ContractToEdit>(store, c => c.CompanyId == id) || Any<ReglementToEdit>(store, r => r.CompanyId == id)
                || Any<PurchaseDocumentToEdit>(store, p => p.CompanyId == id))
                return Results.Ok(DeleteResult.InUse);
            store.Of<AppCompanyToEdit>().Delete(id);
            DeleteWhere<AppNumberingToEdit>(store, n => n.AppCompanyId == id, n => n.Id);
            DeleteWhere<AppCompanyRIBToEdit>(store, r => r.AppCompanyId == id, r => r.Id);
            DeleteWhere<VatToEdit>(store, v => v.CompanyId == id, v => v.Id);
            DeleteWhere<AppCompanyEbpConfig>(store, c => c.CompanyId == id, c => c.Id);
            DeleteWhere<CompanyReportRow>(store, r => r.AppCompanyId == id, r => r.Id);
            return Results.Ok(DeleteResult.Success);
        });

        // No settings yet is a success with no value.
        app.MapGet("/company/getebpconfig", (int companyId, Store store) =>
            store.Of<AppCompanyToEdit>().Get(companyId) == null
                ? ErpApiServer.NotFound("Société introuvable.")
                : Results.Json(EbpConfigOf(store, companyId)));

        app.MapPost("/company/saveebpconfig", (AppCompanyEbpConfig config, Store store) =>
        {
            if (store.Of<AppCompanyToEdit>().Get(config.CompanyId) == null) return ErpApiServer.NotFound("Société introuvable.");
            config.Id = EbpConfigOf(store, config.CompanyId)?.Id;
            return Results.Ok(store.Of<AppCompanyEbpConfig>().Save(config));
        });
    }

    private static void MapCompanyReports(WebApplication app)
    {
        app.MapPost("/company/companyreportssearch", (CompanyReportSearchRequest request, Store store) =>
            store.Of<CompanyReportRow>().All()
                .Where(r => r.AppCompanyId == request.CompanyId && (request.IsActive == null || r.IsActive == request.IsActive))
                .OrderBy(r => r.ReportType)
                .Select(r => new AppCompanyReportToList { AppCompanyId = r.AppCompanyId, ReportType = r.ReportType, IsActive = r.IsActive, EmailSubject = r.EmailSubject, EmailBody = r.EmailBody })
                .ToList());

        app.MapGet("/company/companyreportgetforedit", (int companyId, short reportType, Store store) =>
            ReportOf(store, companyId, reportType) is { } report
                ? Results.Ok<AppCompanyReportToEdit>(report)
                : ErpApiServer.NotFound("Aucun modèle de rapport pour ce type de document."));

        app.MapPost("/company/companyreportedit", (CompanyReportRow report, Store store) =>
        {
            if (store.Of<AppCompanyToEdit>().Get(report.AppCompanyId) == null) return ErpApiServer.NotFound("Société introuvable.");
            if (!Enum.IsDefined((DocumentType)report.ReportType)) return ErpApiServer.BadRequest("Type de document inconnu.");
            report.Id = ReportOf(store, report.AppCompanyId, report.ReportType)?.Id ?? 0;
            store.Of<CompanyReportRow>().Save(report);
            return Results.Ok(true);
        });

        app.MapGet("/company/companyreportdelete", (int companyId, short reportType, Store store) =>
            Results.Ok(ReportOf(store, companyId, reportType) is { } report && store.Of<CompanyReportRow>().Delete(report.Id)
                ? DeleteResult.Success : DeleteResult.NotFound));
    }

    private static void MapNumberings(WebApplication app)
    {
        app.MapPost("/numberingcontroller/numberingsearch", (NumberingSearchRequest request, Store store) =>
            ErpApiServer.Page<NumberingSearchResponse, AppNumberingToEdit>(request,
                store.Of<AppNumberingToEdit>().All()
                    .Where(n => (request.CompanyId == null || n.AppCompanyId == request.CompanyId) && (request.IsActive == null || n.IsActive == request.IsActive))
                    .OrderBy(n => n.DocumentType),
                n => [n.Title, n.NumberFormat]));

        app.MapGet("/numberingcontroller/numberinggetforedit", (int numberingId, Store store) =>
            store.Of<AppNumberingToEdit>().Get(numberingId) is { } numbering ? Results.Ok(numbering) : ErpApiServer.NotFound("Numérotation introuvable."));

        // One numbering per company and document type; the format must expand (one [N3]..[N9] counter).
        app.MapPost("/numberingcontroller/numberingedit", (AppNumberingToEdit numbering, Store store) =>
        {
            if (numbering.AppCompanyId is not int companyId || store.Of<AppCompanyToEdit>().Get(companyId) == null)
                return ErpApiServer.BadRequest("Société inconnue.");
            if (numbering.DocumentType is not short type || !Enum.IsDefined((DocumentType)type)) return ErpApiServer.BadRequest("Type de document inconnu.");
            var mode = (CounterInitialisationMode?)numbering.CounterInitialisationMode;
            if (mode != null && !Enum.IsDefined(mode.Value)) return ErpApiServer.BadRequest("Mode d'initialisation du compteur inconnu.");
            if (mode is CounterInitialisationMode.FiscalYearStartedInN or CounterInitialisationMode.FiscalYearStartedInNPlus1 && numbering.FiscalYearStartMonth is not (>= 1 and <= 12))
                return ErpApiServer.BadRequest("Le mois de début d'exercice doit être compris entre 1 et 12.");
            if (string.IsNullOrEmpty(numbering.NumberFormat?.Numbering_FormatNumber(1, mode, DateTime.Today, numbering.FiscalYearStartMonth)))
                return ErpApiServer.BadRequest("Format de numérotation invalide : un seul compteur [N3] à [N9] est attendu.");
            if (numbering.Id > 0 && store.Of<AppNumberingToEdit>().Get(numbering.Id.Value) == null) return ErpApiServer.NotFound("Numérotation introuvable.");
            if (Any<AppNumberingToEdit>(store, n => n.Id != numbering.Id && n.AppCompanyId == companyId && n.DocumentType == type))
                return ErpApiServer.BadRequest("Une numérotation existe déjà pour ce type de document.");
            return Results.Ok(store.Of<AppNumberingToEdit>().Save(numbering));
        });
    }

    private static void MapRibs(WebApplication app)
    {
        app.MapGet("/ribcontroller/ribsearch", (int companyId, Store store) =>
            store.Of<AppCompanyRIBToEdit>().All().Where(r => r.AppCompanyId == companyId).OrderByDescending(r => r.IsDefault).ThenBy(r => r.Name).ToList());

        app.MapGet("/ribcontroller/ribgetforedit", (int id, Store store) =>
            store.Of<AppCompanyRIBToEdit>().Get(id) is { } rib ? Results.Ok(rib) : ErpApiServer.NotFound("RIB introuvable."));

        // One default per company: a default RIB takes the flag from the others, and a company's only RIB is its default.
        app.MapPost("/ribcontroller/ribedit", (AppCompanyRIBToEdit rib, Store store) =>
        {
            var table = store.Of<AppCompanyRIBToEdit>();
            if (rib.AppCompanyId is not int companyId || store.Of<AppCompanyToEdit>().Get(companyId) == null) return ErpApiServer.BadRequest("Société inconnue.");
            if (string.IsNullOrWhiteSpace(rib.Name)) return ErpApiServer.BadRequest("Le libellé du RIB est obligatoire.");
            if (rib.Id > 0 && table.Get(rib.Id.Value) == null) return ErpApiServer.NotFound("RIB introuvable.");
            var others = table.All().Where(r => r.AppCompanyId == companyId && r.Id != rib.Id).ToList();
            rib.IsDefault |= !others.Any(r => r.IsDefault);
            int id = table.Save(rib);
            if (rib.IsDefault)
                foreach (var other in others.Where(r => r.IsDefault)) { other.IsDefault = false; table.Save(other); }
            return Results.Ok(id);
        });

        // Refused while a quote or a payment names it; deleting the default hands the flag to the company's next RIB.
        app.MapPost("/ribcontroller/ribdelete", (DeleteRequest request, Store store) =>
        {
            var table = store.Of<AppCompanyRIBToEdit>();
            var rib = table.Get(request.Id);
            if (rib == null) return Results.Ok(DeleteResult.NotFound);
            if (Any<DevisToEdit>(store, d => d.RibId == rib.Id) || Any<ReglementToEdit>(store, r => r.RibId == rib.Id)) return Results.Ok(DeleteResult.InUse);
            table.Delete(request.Id);
            if (rib.IsDefault && table.All().Where(r => r.AppCompanyId == rib.AppCompanyId).MinBy(r => r.Id) is { } next)
            {
                next.IsDefault = true;
                table.Save(next);
            }
            return Results.Ok(DeleteResult.Success);
        });
    }

    private static void MapVats(WebApplication app)
    {
        app.MapPost("/vatcontroller/vatsearch", (VatSearchRequest request, Store store) =>
            ErpApiServer.Page<VatSearchResponse, VatToList>(request,
                store.Of<VatToEdit>().All().Where(v => v.CompanyId == request.CompanyId).OrderByDescending(v => v.Rate)
                    .Select(v => new VatToList { Id = v.Id!.Value, CompanyId = v.CompanyId, EbpId = v.EbpId, Description = v.Description, Rate = v.Rate, CodeComptable = v.CodeComptable }),
                v => [v.Description, v.CodeComptable, v.Rate.ToString(CultureInfo.InvariantCulture)]));

        app.MapGet("/vatcontroller/vatgetforedit", (int vatId, Store store) =>
            store.Of<VatToEdit>().Get(vatId) is { } vat ? Results.Ok(vat) : ErpApiServer.NotFound("Taux de TVA introuvable."));

        app.MapPost("/vatcontroller/vatedit", (VatToEdit vat, Store store) =>
        {
            if (store.Of<AppCompanyToEdit>().Get(vat.CompanyId) == null) return ErpApiServer.BadRequest("Société inconnue.");
            if (string.IsNullOrWhiteSpace(vat.Description)) return ErpApiServer.BadRequest("Le libellé du taux est obligatoire.");
            if (vat.Rate is < 0 or > 1) return ErpApiServer.BadRequest("Le taux doit être compris entre 0 et 1.");
            if (vat.Id > 0 && store.Of<VatToEdit>().Get(vat.Id.Value) == null) return ErpApiServer.NotFound("Taux de TVA introuvable.");
            return Results.Ok(store.Of<VatToEdit>().Save(vat));
        });

        // In use: a quote line naming the rate (or, without a rate id, carrying its value) or an invoice line at its value, in the same company.
        app.MapPost("/vatcontroller/vatdelete", (DeleteRequest request, Store store) =>
        {
            var vat = store.Of<VatToEdit>().Get(request.Id);
            if (vat == null) return Results.Ok(DeleteResult.NotFound);
            if (Any<DevisToEdit>(store, d => d.CompanyId == vat.CompanyId && (d.Lignes ?? []).Any(l => l.VatRateId == vat.Id || (l.VatRateId == null && l.TauxTva == vat.Rate)))
                || Any<FactureToEdit>(store, f => f.CompanyId == vat.CompanyId && (f.Lignes ?? []).Any(l => l.TauxTva == vat.Rate)))
                return Results.Ok(DeleteResult.InUse);
            store.Of<VatToEdit>().Delete(request.Id);
            return Results.Ok(DeleteResult.Success);
        });
    }

    private static bool Any<T>(Store store, Func<T, bool> match) where T : class => store.Of<T>().All().Any(match);

    private static void DeleteWhere<T>(Store store, Func<T, bool> match, Func<T, int?> id) where T : class
    {
        foreach (var row in store.Of<T>().All().Where(match)) store.Of<T>().Delete(id(row)!.Value);
    }

    private static AppCompanyEbpConfig? EbpConfigOf(Store store, int companyId)
        => store.Of<AppCompanyEbpConfig>().All().FirstOrDefault(c => c.CompanyId == companyId);

    private static CompanyReportRow? ReportOf(Store store, int companyId, short reportType)
        => store.Of<CompanyReportRow>().All().FirstOrDefault(r => r.AppCompanyId == companyId && r.ReportType == reportType);
}
