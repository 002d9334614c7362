// Stand-in for the ERP API server: the accounting export of invoices and credit notes.
using System.Globalization;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Api;

public static partial class DocumentEndpoints
{
    private static void MapExport(WebApplication app)
    {
        string c = ERPRoutes.ExportComptaController;

        app.MapPost(Route(c, ERPRoutes.ExportCompta_Search), (ExportComptaSearchRequest r, Store store) =>
            ErpApiServer.Page<ExportComptaSearchResponse, ExportComptaToList>(r,
                store.Of<ExportComptaToList>().All().Where(e => e.CompanyId == r.CompanyId && InRange(e.DateExport, r.DateFrom, r.DateTo)),
                e => [e.ExportFileName, e.Contenu]));

        app.MapPost(Route(c, ERPRoutes.ExportCompta_ExportFactures), (ExportComptaExportFacturesRequest r, Store store) =>
        {
            if (r.FactureIds is not { Count: > 0 }) return ErpApiServer.BadRequest("Aucune facture à exporter.");
            var ids = r.FactureIds.Distinct().ToList();
            var factures = ids.Select(store.Of<FactureToEdit>().Get).OfType<FactureToEdit>().Where(f => f.CompanyId == r.CompanyId).ToList();
            if (factures.Count != ids.Count) return ErpApiServer.NotFound("Facture introuvable pour cette société.");
            if (factures.FirstOrDefault(f => f.NumeroDocument == null) is { } draft) return ErpApiServer.BadRequest($"Le document {draft.Id} n'est pas généré : il ne peut pas être exporté.");
            if (factures.FirstOrDefault(f => f.ExportId != null) is { } done) return ErpApiServer.BadRequest($"Le document {done.NumeroDocument} est déjà exporté.");
            var export = new ExportComptaToList { CompanyId = r.CompanyId, DateExport = DateTime.Now, Contenu = ExportCsv(store, factures) };
            int id = store.Of<ExportComptaToList>().Save(export);
            foreach (var f in factures)
            {
                f.ExportId = id;
                store.Of<FactureToEdit>().Save(f);
            }
            return Results.Ok(id);
        });

        app.MapGet(Route(c, ERPRoutes.ExportCompta_GetDocuments), (int exportId, Store store) =>
        {
            if (store.Of<ExportComptaToList>().Get(exportId) == null) return ErpApiServer.NotFound("Export introuvable.");
            return Results.Ok(store.Of<FactureToEdit>().All().Where(f => f.ExportId == exportId).Select(f =>
            {
                var pdf = f.Attachments.FirstOrDefault(a => a.Name == $"{f.NumeroDocument}.pdf");
                return new ExportComptaDocumentToList { FactureId = f.Id!.Value, ExportId = exportId, NumeroDocument = f.NumeroDocument, AppFileId = pdf?.AppFileId, Extension = pdf?.Extension };
            }).ToList());
        });

        app.MapPost(Route(c, ERPRoutes.ExportCompta_Delete), (DeleteRequest r, Store store) =>
        {
            if (store.Of<ExportComptaToList>().Get(r.Id) == null) return Results.Ok(DeleteResult.NotFound);
            foreach (var f in store.Of<FactureToEdit>().All().Where(f => f.ExportId == r.Id))
            {
                f.ExportId = null;
                store.Of<FactureToEdit>().Save(f);
            }
            return Results.Ok(store.Of<ExportComptaToList>().Delete(r.Id) ? DeleteResult.Success : DeleteResult.NotFound);
        });
    }

    /// <summary>One line a document: date, number, type, the customer's account code and name, then HT, VAT and TTC amounts (credit notes negative).</summary>
    private static string ExportCsv(Store store, IEnumerable<FactureToEdit> factures)
    {
        static string Amount(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
        var lines = factures.OrderBy(f => f.DateDocument).ThenBy(f => f.NumeroDocument).Select(f =>
        {
            var entity = Entity(store, f.EntityId);
            int sign = f.DocumentType == (short)DocumentType.Avoir ? -1 : 1;
            return string.Join(';', Day(f.DateDocument), f.NumeroDocument, sign < 0 ? "AV" : "FA", entity?.CodeComptable, entity?.Name,
                Amount(sign * f.TotalHT), Amount(sign * f.TotalTVA), Amount(sign * f.TotalTTC));
        });
        return string.Join('\n', lines.Prepend("Date;Piece;Type;Compte;Tiers;HT;TVA;TTC"));
    }
}
