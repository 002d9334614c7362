// Stand-in for the ERP API server: sale documents (quotes, invoices and credit notes, payments, reminders, accounting export).
using System.Globalization;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.Shared.Extensions;
using AlteRo.ERP.Shared.Model;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Api;

public static partial class DocumentEndpoints
{
    public static void Map(WebApplication app)
    {
        MapDevis(app);
        MapFacture(app);
        MapExport(app);
        MapReglement(app);
        MapRelance(app);
    }

    private static string Route(string controller, string action) => "/" + Routes.Combine(controller, action);

    /// <summary>True when the date lies between the bounds' days, both included; an unset bound does not filter.</summary>
    private static bool InRange(DateTime? date, DateTime? from, DateTime? to)
        => (from == null || date >= from.Value.Date) && (to == null || date < to.Value.Date.AddDays(1));

    /// <summary>Gives the rows without an id the next ids after the highest one of the list.</summary>
    private static void NumberRows<T>(List<T> rows, Func<T, int?> id, Action<T, int> setId)
    {
        int next = rows.Max(id) ?? 0;
        foreach (var row in rows.Where(r => id(r) is null or <= 0)) setId(row, ++next);
    }

    private static bool CompanyExists(Store store, int companyId) => store.Of<AppCompanyToEdit>().Get(companyId) != null;

    private static EntityToEdit? Entity(Store store, int? id) => id is int i ? store.Of<EntityToEdit>().Get(i) : null;

    /// <summary>The given address, else the entity's main address (invoicing first), else its first one.</summary>
    private static AddressToEdit? Address(Store store, EntityToEdit? entity, int? addressId = null)
        => (addressId is int a ? store.Of<AddressToEdit>().Get(a) : null)
           ?? (entity == null ? null : store.Of<AddressToEdit>().All().Where(x => x.EntityId == entity.Id)
               .OrderByDescending(x => x.IsMainInvoicing).ThenByDescending(x => x.IsMainContractor).ThenBy(x => x.Id).FirstOrDefault());

    private static string? UserName(Store store, int? id)
        => id is int i && store.Of<AppUserToEdit>().Get(i) is { } u ? $"{u.FirstName} {u.LastName}".Trim() : null;

    /// <summary>The next number of the company's active numbering for the document type (its counter for the
    /// numbering's year moves on only when the format is valid), or the reason there is none.</summary>
    private static (string? Number, string? Error) NextNumber(Store store, int companyId, DocumentType type, DateTime date)
    {
        var numbering = store.Of<AppNumberingToEdit>().All()
            .FirstOrDefault(n => n.AppCompanyId == companyId && n.DocumentType == (short)type && n.IsActive != false);
        if (numbering?.NumberFormat == null) return (null, $"Aucune numérotation active pour le type de document {type}.");
        var mode = (CounterInitialisationMode?)numbering.CounterInitialisationMode;
        if (string.IsNullOrEmpty(numbering.NumberFormat.Numbering_FormatNumber(1, mode, date, numbering.FiscalYearStartMonth)))
            return (null, $"Format de numérotation invalide : {numbering.NumberFormat}");
        int year = date.Year;
        if (mode is CounterInitialisationMode.FiscalYearStartedInN or CounterInitialisationMode.FiscalYearStartedInNPlus1 && numbering.FiscalYearStartMonth is int start)
            year = (date.Month >= start ? date.Year : date.Year - 1) + (mode == CounterInitialisationMode.FiscalYearStartedInNPlus1 ? 1 : 0);
        int counter = store.Counters.AddOrUpdate((numbering.Id!.Value, year), 1, (_, last) => last + 1);
        return (numbering.NumberFormat.Numbering_FormatNumber(counter, mode, date, numbering.FiscalYearStartMonth), null);
    }

    /// <summary>Stores the generated PDF and lists it in the attachments under its full file name, the name the screens look it up by.</summary>
    private static void AttachPdf(Store store, List<AppFileInfoToList> attachments, string number, byte[] pdf)
    {
        var file = store.AddFile($"{number}.pdf", pdf);
        var info = store.FileInfo(file);
        info.Name = file.Name;
        attachments.RemoveAll(a => a.Name == file.Name);
        attachments.Add(info);
    }

    // ── PDF content ─────────────────────────────────────────────────────────

    private static string Day(DateTime? date) => date?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-";

    private static string Qty(decimal? value) => (value ?? 0).ToString("0.##", CultureInfo.GetCultureInfo("fr-FR"));

    /// <summary>A VAT rate, a ratio (0.2), shown as a percentage.</summary>
    private static string Rate(decimal rate) => Qty(rate * 100) + " %";

    /// <summary>The text's non-blank lines.</summary>
    private static string[] TextLines(string? text) => (text ?? "").Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    /// <summary>The party's name then its header lines; nothing when neither is known.</summary>
    private static IEnumerable<string> Party(Store store, string label, int? entityId, string? entete)
    {
        var entity = Entity(store, entityId);
        if (entity == null && string.IsNullOrWhiteSpace(entete)) yield break;
        yield return $"{label} : {entity?.Name}".TrimEnd(' ', ':');
        foreach (var line in TextLines(entete)) yield return "  " + line;
    }

    private static string LinePrint(bool isTitle, string? level, string? code, string? text, decimal? quantite, string? unite, decimal? prix, decimal montantHT, bool isOptional)
        => isTitle ? $"{level} {text}".Trim().ToUpperInvariant()
            : $"{level} {code} {text}".Trim() + (quantite == null && prix == null ? "" : $" : {$"{Qty(quantite)} {unite}".Trim()} x {Pdf.Money(prix)} = {Pdf.Money(montantHT)}") + (isOptional ? " (option)" : "");

    private static IEnumerable<string> TotalsPrint(decimal ht, decimal tva, decimal ttc)
        => ["", $"Total HT : {Pdf.Money(ht)}", $"Total TVA : {Pdf.Money(tva)}", $"Total TTC : {Pdf.Money(ttc)}"];
}
