// Stand-in for the ERP API server: payments (règlements), reminders (relances) and reminder levels.
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

/// <summary>A stored reminder: one per invoice and reminder level.</summary>
public class StoredRelance : RelanceToEdit
{
    public int Id { get; set; }
}

public static partial class DocumentEndpoints
{
    private static void MapReglement(WebApplication app)
    {
        string c = ERPRoutes.ReglementController;

        app.MapPost(Route(c, ERPRoutes.Reglement_Search), (ReglementSearchRequest r, Store store) =>
        {
            var rows = store.Of<ReglementToEdit>().All().Where(p => p.CompanyId == r.CompanyId
                    && (r.FactureId == null || p.FactureId == r.FactureId || p.AvoirId == r.FactureId)
                    && InRange(p.DateReglement, r.DateFrom, r.DateTo)
                    && (p.EstAutomatique ? r.ShowAutomatic : r.ShowManual))
                .Select(p => ReglementRow(store, p));
            return ErpApiServer.Page<ReglementSearchResponse, ReglementToList>(r, rows, p => [p.FactureNumero, p.AvoirNumero, p.FactureEntityName, p.Reference, p.Commentaire]);
        });

        app.MapGet(Route(c, ERPRoutes.Reglement_GetForEdit), (int reglementId, Store store)
            => store.Of<ReglementToEdit>().Get(reglementId) is { } p ? Results.Ok(p) : ErpApiServer.NotFound("Règlement introuvable."));

        app.MapPost(Route(c, ERPRoutes.Reglement_Edit), (ReglementToEdit p, Store store) =>
        {
            if (p.Montant == 0) return ErpApiServer.BadRequest("Le montant du règlement doit être renseigné.");
            if (p.FactureId == null && p.AvoirId == null) return ErpApiServer.BadRequest("Un règlement porte sur une facture ou un avoir.");
            var stored = p.Id > 0 ? store.Of<ReglementToEdit>().Get(p.Id.Value) : null;
            if (p.Id > 0 && stored == null) return ErpApiServer.NotFound("Règlement introuvable.");
            foreach (var documentId in new[] { p.FactureId, p.AvoirId }.OfType<int>())
            {
                var f = store.Of<FactureToEdit>().Get(documentId);
                if (f == null) return ErpApiServer.NotFound($"Document {documentId} introuvable.");
                if (f.CompanyId != p.CompanyId) return ErpApiServer.BadRequest($"Le document {f.NumeroDocument} appartient à une autre société.");
            }
            int id = store.Of<ReglementToEdit>().Save(p);
            SettleDocuments(store, p.FactureId, p.AvoirId, stored?.FactureId, stored?.AvoirId);
            return Results.Ok(id);
        });

        app.MapPost(Route(c, ERPRoutes.Reglement_Delete), (DeleteRequest r, Store store) =>
        {
            var p = store.Of<ReglementToEdit>().Get(r.Id);
            if (p == null || !store.Of<ReglementToEdit>().Delete(r.Id)) return Results.Ok(DeleteResult.NotFound);
            SettleDocuments(store, p.FactureId, p.AvoirId);
            return Results.Ok(DeleteResult.Success);
        });
    }

    private static void SettleDocuments(Store store, params int?[] documentIds)
    {
        var ledger = Ledger.Of(store);
        foreach (var f in documentIds.OfType<int>().Distinct().Select(store.Of<FactureToEdit>().Get).OfType<FactureToEdit>())
        {
            Settle(f, ledger);
            store.Of<FactureToEdit>().Save(f);
        }
    }

    private static ReglementToList ReglementRow(Store store, ReglementToEdit p)
    {
        var facture = p.FactureId is int f ? store.Of<FactureToEdit>().Get(f) : null;
        var avoir = p.AvoirId is int a ? store.Of<FactureToEdit>().Get(a) : null;
        return new ReglementToList
        {
            Id = p.Id!.Value, CompanyId = p.CompanyId, FactureId = p.FactureId, AvoirId = p.AvoirId,
            RibId = p.RibId, RibName = p.RibId is int rib ? store.Of<AppCompanyRIBToEdit>().Get(rib)?.Name : null,
            DateReglement = p.DateReglement, Montant = p.Montant, EstAutomatique = p.EstAutomatique, Reference = p.Reference, Commentaire = p.Commentaire,
            FactureNumero = facture?.NumeroDocument, FactureTotalTTC = facture?.TotalTTC, FactureEntityId = facture?.EntityId,
            FactureEntityName = Entity(store, facture?.EntityId)?.Name, AvoirNumero = avoir?.NumeroDocument, AvoirTotalTTC = avoir?.TotalTTC,
            IsAcompte = facture?.IsDownPayment == true
        };
    }

    private static void MapRelance(WebApplication app)
    {
        string c = ERPRoutes.RelanceController;

        app.MapGet(Route(c, ERPRoutes.Relance_SearchByFacture), (int factureId, Store store) =>
        {
            if (store.Of<FactureToEdit>().Get(factureId) == null) return ErpApiServer.NotFound("Facture introuvable.");
            return Results.Ok(store.Of<StoredRelance>().All().Where(x => x.FactureId == factureId).OrderBy(x => x.DateEnvoi)
                .Select(x => ToRelance(store, x)).ToList());
        });

        app.MapGet(Route(c, ERPRoutes.Relance_GetForEdit), (int factureId, int relanceParametresId, Store store) =>
        {
            var f = store.Of<FactureToEdit>().Get(factureId);
            if (f == null) return ErpApiServer.NotFound("Facture introuvable.");
            var level = store.Of<RelanceParametresToEdit>().Get(relanceParametresId);
            if (level == null) return ErpApiServer.NotFound("Niveau de relance introuvable.");
            var sent = store.Of<StoredRelance>().All().FirstOrDefault(x => x.FactureId == factureId && x.RelanceParametresId == relanceParametresId);
            return Results.Ok(sent != null ? ToRelance(store, sent) : new RelanceToEdit
            {
                FactureId = factureId, RelanceParametresId = relanceParametresId, RelanceParametres = level,
                Texte1 = RelanceText(store, level.Texte1, f), Texte2 = RelanceText(store, level.Texte2, f)
            });
        });

        app.MapPost(Route(c, ERPRoutes.Relance_Edit), (RelanceToEdit r, Store store) =>
        {
            var f = store.Of<FactureToEdit>().Get(r.FactureId);
            if (f == null) return ErpApiServer.NotFound("Facture introuvable.");
            if (f.NumeroDocument == null) return ErpApiServer.BadRequest("Une facture non générée ne peut pas être relancée.");
            if (r.RelanceParametresId == null) return ErpApiServer.BadRequest("Le niveau de relance est obligatoire.");
            var level = store.Of<RelanceParametresToEdit>().Get(r.RelanceParametresId.Value);
            if (level == null) return ErpApiServer.NotFound("Niveau de relance introuvable.");
            var relance = new StoredRelance { FactureId = f.Id!.Value, RelanceParametresId = level.Id, Texte1 = r.Texte1, Texte2 = r.Texte2, DateEnvoi = r.DateEnvoi ?? DateTime.Now };
            relance.Id = store.Of<StoredRelance>().All().FirstOrDefault(x => x.FactureId == f.Id && x.RelanceParametresId == level.Id)?.Id ?? 0;
            relance.AppFileId = store.AddFile($"Relance_{f.NumeroDocument}_N{level.Niveau}.pdf", RelancePdf(store, f, level, relance)).Id;
            return Results.Ok(store.Of<StoredRelance>().Save(relance));
        });

        app.MapGet(Route(c, ERPRoutes.RelanceParametres_GetAll), (Store store)
            => Results.Ok(store.Of<RelanceParametresToEdit>().All().OrderBy(p => p.Niveau).ThenBy(p => p.DelaiJours).ToList()));

        app.MapPost(Route(c, ERPRoutes.RelanceParametres_Edit), (RelanceParametresToEdit p, Store store) =>
        {
            if (p.Niveau is < 1 or > 4) return ErpApiServer.BadRequest("Le niveau de relance va de 1 à 4.");
            if (string.IsNullOrWhiteSpace(p.Titre)) return ErpApiServer.BadRequest("Le titre du niveau de relance est obligatoire.");
            if (p.DelaiJours < 0) return ErpApiServer.BadRequest("Le délai de relance ne peut pas être négatif.");
            if (p.Id > 0 && store.Of<RelanceParametresToEdit>().Get(p.Id.Value) == null) return ErpApiServer.NotFound("Niveau de relance introuvable.");
            return Results.Ok(store.Of<RelanceParametresToEdit>().Save(p));
        });

        app.MapPost(Route(c, ERPRoutes.RelanceParametres_Delete), (DeleteRequest r, Store store) => Results.Ok(
            store.Of<RelanceParametresToEdit>().Get(r.Id) == null ? DeleteResult.NotFound
            : store.Of<StoredRelance>().All().Any(x => x.RelanceParametresId == r.Id) ? DeleteResult.InUse
            : store.Of<RelanceParametresToEdit>().Delete(r.Id) ? DeleteResult.Success : DeleteResult.NotFound));
    }

    private static RelanceToEdit ToRelance(Store store, StoredRelance x) => new()
    {
        FactureId = x.FactureId, RelanceParametresId = x.RelanceParametresId, Texte1 = x.Texte1, Texte2 = x.Texte2, AppFileId = x.AppFileId, DateEnvoi = x.DateEnvoi,
        RelanceParametres = x.RelanceParametresId is int id ? store.Of<RelanceParametresToEdit>().Get(id) : null
    };

    /// <summary>The level's text with the invoice's fields put in: {NumeroDocument}, {DateDocument}, {DateEcheance}, {MontantDu}, {Client}.</summary>
    private static string? RelanceText(Store store, string? text, FactureToEdit f) => text?
        .Replace("{NumeroDocument}", f.NumeroDocument).Replace("{DateDocument}", Day(f.DateDocument)).Replace("{DateEcheance}", Day(f.DateEcheance))
        .Replace("{MontantDu}", Pdf.Money(f.TotalTTC - f.MontantDejaPaye)).Replace("{Client}", Entity(store, f.EntityId)?.Name ?? f.EntityEntete?.Split('\n')[0].Trim());

    private static byte[] RelancePdf(Store store, FactureToEdit f, RelanceParametresToEdit level, RelanceToEdit r)
    {
        var lines = new List<string> { $"Date : {Day(r.DateEnvoi)}", $"Niveau {level.Niveau}" };
        lines.AddRange(Party(store, "Client", f.EntityId, f.EntityEntete));
        lines.Add("");
        lines.AddRange(TextLines(r.Texte1));
        int late = f.DateEcheance == null ? 0 : Math.Max(0, (DateTime.Today - f.DateEcheance.Value.Date).Days);
        lines.Add($"Facture {f.NumeroDocument} du {Day(f.DateDocument)}, échéance {Day(f.DateEcheance)} ({late} jours de retard)");
        lines.Add($"Montant TTC : {Pdf.Money(f.TotalTTC)}  Déjà payé : {Pdf.Money(f.MontantDejaPaye)}  Reste dû : {Pdf.Money(f.TotalTTC - f.MontantDejaPaye)}");
        lines.AddRange(TextLines(r.Texte2));
        return Pdf.Build($"{level.Titre} - facture {f.NumeroDocument}", lines);
    }
}
