// Stand-in for the ERP API server: quotes (devis).
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Api;

public static partial class DocumentEndpoints
{
    private static void MapDevis(WebApplication app)
    {
        string c = ERPRoutes.DevisController;

        app.MapPost(Route(c, ERPRoutes.Devis_Search), (DevisSearchRequest r, Store store) =>
        {
            var rows = store.Of<DevisToEdit>().All().Where(d => d.CompanyId == r.CompanyId
                    && (r.OnlyEbpHistory ? d.EbpId != null : r.IncludeEbpHistory || d.EbpId == null)
                    && (r.EntityId == null || r.EntityId == d.EntityId_Contractant || r.EntityId == d.EntityId_Facture)
                    && (r.Statut is null or -1 || (short)d.Statut == r.Statut)
                    && (r.StatutList is not { Count: > 0 } || r.StatutList.Contains(d.Statut))
                    && InRange(d.DateDevis, r.DateFrom, r.DateTo) && InRange(d.DateValidite, r.DateValiditeFrom, r.DateValiditeTo)
                    && (r.UserId == null || d.UserId == r.UserId)
                    && (r.SellerUserId == null || d.SellerUserId == r.SellerUserId)
                    && (r.SellerUserIds is not { Count: > 0 } || d.SellerUserId is int s && r.SellerUserIds.Contains(s)))
                .Select(d => DevisRow(store, d));
            return ErpApiServer.Page<DevisSearchResponse, DevisToList>(r, rows, d => [d.NumeroDevis, d.EntityName, d.EntityCode, d.EntityCity, d.Objet, d.DealCaption]);
        });

        app.MapGet(Route(c, ERPRoutes.Devis_GetForEdit), (int devisId, Store store)
            => store.Of<DevisToEdit>().Get(devisId) is { } d ? Results.Ok(d) : ErpApiServer.NotFound("Devis introuvable."));

        app.MapGet(Route(c, ERPRoutes.Devis_GetForArchive), (int saleDocumentId, Store store)
            => store.Of<DevisToEdit>().Get(saleDocumentId) is { EbpId: not null } d ? Results.Ok(d) : ErpApiServer.NotFound("Devis d'archive introuvable."));

        app.MapPost(Route(c, ERPRoutes.Devis_Edit), (DevisToEdit d, Store store)
            => DevisError(store, d, generating: false) ?? Results.Ok(SaveDevis(store, d)));

        app.MapPost(Route(c, ERPRoutes.Devis_Delete), (DeleteRequest r, Store store) => Results.Ok(store.Of<DevisToEdit>().Get(r.Id) switch
        {
            null => DeleteResult.NotFound,
            { NumeroDevis: not null } => DeleteResult.InUse,
            _ => store.Of<DevisToEdit>().Delete(r.Id) ? DeleteResult.Success : DeleteResult.NotFound
        }));

        app.MapGet(Route(c, ERPRoutes.Devis_SetStatut), (int devisId, StatutDevis statut, DateTime statutDate, Store store) =>
        {
            var d = store.Of<DevisToEdit>().Get(devisId);
            if (d == null) return ErpApiServer.NotFound("Devis introuvable.");
            if (statut == StatutDevis.Aucun || !Enum.IsDefined(statut)) return ErpApiServer.BadRequest("Statut de devis invalide.");
            (d.Statut, d.StatutDate) = (statut, statutDate);
            store.Of<DevisToEdit>().Save(d);
            return Results.Ok(true);
        });

        app.MapPost(Route(c, ERPRoutes.Devis_Generate), (DevisGenerateRequest r, Store store) =>
        {
            var d = r.ItemToSave;
            if (d == null) return ErpApiServer.BadRequest("Aucun devis à générer.");
            if (DevisError(store, d, generating: true) is { } error) return error;
            var (number, numberError) = NextNumber(store, d.CompanyId, DocumentType.Devis, d.DateDevis == default ? DateTime.Today : d.DateDevis);
            if (number == null) return ErpApiServer.BadRequest(numberError!);
            if (d.Statut == StatutDevis.Brouillon) (d.Statut, d.StatutDate) = (StatutDevis.Envoye, DateTime.Now);
            int id = SaveDevis(store, d, number);
            var pdf = DevisPdf(store, d);
            AttachPdf(store, d.Attachments, number, pdf);
            store.Of<DevisToEdit>().Save(d);
            return Results.Ok(new DevisGenerateResponse { OriginalReportData = pdf, NewDevisNumber = number, SavedItemId = id });
        });

        app.MapPost(Route(c, ERPRoutes.Devis_PrintPreview), (DevisPrintPreviewRequest r, Store store)
            => r.ItemToPrint == null ? ErpApiServer.BadRequest("Aucun devis à prévisualiser.")
                : Results.Ok(new DevisPrintPreviewResponse { ReportData = DevisPdf(store, r.ItemToPrint) }));
    }

    /// <summary>Why the quote cannot be saved (or generated), or null.</summary>
    private static IResult? DevisError(Store store, DevisToEdit d, bool generating)
    {
        if (!CompanyExists(store, d.CompanyId)) return ErpApiServer.BadRequest("Société inconnue.");
        var stored = d.Id > 0 ? store.Of<DevisToEdit>().Get(d.Id.Value) : null;
        if (d.Id > 0 && stored == null) return ErpApiServer.NotFound("Devis introuvable.");
        if (!generating) return null;
        if (stored?.NumeroDevis != null) return ErpApiServer.BadRequest($"Le devis {stored.NumeroDevis} est déjà généré.");
        return null;
    }

    /// <summary>Stores the quote with its lines; the number and attachments stay the stored ones (a number is given only by generation). Returns the id.</summary>
    private static int SaveDevis(Store store, DevisToEdit d, string? number = null)
    {
        var stored = d.Id > 0 ? store.Of<DevisToEdit>().Get(d.Id.Value) : null;
        d.NumeroDevis = number ?? stored?.NumeroDevis ?? (d.EbpId != null ? d.NumeroDevis : null);
        if (stored != null) d.Attachments = stored.Attachments;
        if (d.DateDevis == default) d.DateDevis = DateTime.Today;
        int id = store.Of<DevisToEdit>().Save(d);
        NumberRows(d.Lignes, l => l.Id, (l, i) => l.Id = i);
        NumberRows(d.TableTva, t => t.Id, (t, i) => t.Id = i);
        d.Lignes.ForEach(l => l.DevisId = id);
        d.TableTva.ForEach(t => t.DevisId = id);
        return store.Of<DevisToEdit>().Save(d);
    }

    private static DevisToList DevisRow(Store store, DevisToEdit d)
    {
        int? entityId = d.EntityId_Contractant ?? d.EntityId_Facture;
        var entity = Entity(store, entityId);
        return new DevisToList
        {
            Id = d.Id!.Value, CompanyId = d.CompanyId, EbpId = d.EbpId, NumeroDevis = d.NumeroDevis, DateDevis = d.DateDevis, DateValidite = d.DateValidite,
            EntityId = entityId, EntityName = entity?.Name, EntityCode = entity?.EbpId,
            EntityCity = Address(store, entity, d.EntityId_Contractant != null ? d.AddressId_Contractant : d.AddressId_Facture)?.City,
            TotalHT = d.TotalHT, TotalTTC = d.TotalTTC, Statut = d.Statut, StatutDate = d.StatutDate, Objet = d.Objet,
            UserId = d.UserId, UserDisplay = UserName(store, d.UserId), SellerUserId = d.SellerUserId, SellerUserDisplay = UserName(store, d.SellerUserId),
            PrivateNote = d.NotePrivee, IsEbpArchive = d.EbpId != null,
            DealId = d.DealId, DealCaption = d.DealId is int deal ? store.Of<DealToEdit>().Get(deal)?.Caption : null
        };
    }

    private static byte[] DevisPdf(Store store, DevisToEdit d)
    {
        var lines = new List<string> { $"Date : {Day(d.DateDevis)}", $"Valable jusqu'au : {Day(d.DateValidite)}" };
        lines.AddRange(Party(store, "Client", d.EntityId_Contractant, d.EntityEntete_Contractant));
        lines.AddRange(Party(store, "Facturation", d.EntityId_Facture, d.EntityEntete_Facture));
        lines.AddRange(Party(store, "Livraison", d.EntityId_Livraison, d.EntityEntete_Livraison));
        if (UserName(store, d.SellerUserId) is { } seller) lines.Add($"Commercial : {seller}");
        if (!string.IsNullOrWhiteSpace(d.Objet)) lines.Add($"Objet : {d.Objet}");
        lines.Add("");
        lines.AddRange(d.Lignes.OrderBy(l => l.LineIndex)
            .Select(l => LinePrint(l.IsTitle, l.LineLevelText, l.Code, l.DescomClear ?? l.Descom, l.Quantite, l.Unite, l.PrixUnitaireHT, l.MontantHT, l.IsOptional)));
        lines.AddRange(d.TableTva.Select(t => $"TVA {Rate(t.Taux)} sur {Pdf.Money(t.BaseHT)} : {Pdf.Money(t.MontantTva)}"));
        lines.AddRange(TotalsPrint(d.TotalHT, d.TotalTVA, d.TotalTTC));
        lines.AddRange(TextLines(d.NotePublique));
        return Pdf.Build($"Devis {d.NumeroDevis ?? "(brouillon)"}", lines);
    }
}
