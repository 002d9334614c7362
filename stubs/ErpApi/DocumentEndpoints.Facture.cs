// Stand-in for the ERP API server: invoices and credit notes (factures, avoirs).
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Api;

public static partial class DocumentEndpoints
{
    public record FactureFileRequest(int FactureId, int AppFileId);

    /// <summary>The payments, reminders and reminder levels the invoice list fields are derived from, read once per request.</summary>
    private record Ledger(List<ReglementToEdit> Payments, List<StoredRelance> Relances, List<RelanceParametresToEdit> Levels)
    {
        public static Ledger Of(Store store) => new(store.Of<ReglementToEdit>().All(), store.Of<StoredRelance>().All(), store.Of<RelanceParametresToEdit>().All());

        /// <summary>Payments settling the document, as an invoice or as a credit note.</summary>
        public IEnumerable<ReglementToEdit> PaymentsOf(int? documentId) => Payments.Where(p => documentId != null && (p.FactureId == documentId || p.AvoirId == documentId));
    }

    private static void MapFacture(WebApplication app)
    {
        string c = ERPRoutes.FactureController;

        app.MapPost(Route(c, ERPRoutes.Facture_Search), (FactureSearchRequest r, Store store) =>
        {
            var ledger = Ledger.Of(store);
            var rows = store.Of<FactureToEdit>().All().Where(f => f.CompanyId == r.CompanyId
                    && (r.OnlyEbpHistory ? f.EbpId != null : r.IncludeEbpHistory || f.EbpId == null)
                    && (r.EntityId == null || f.EntityId == r.EntityId)
                    && (r.DocumentType == null || f.DocumentType == r.DocumentType)
                    && (r.Statut == null || (short)f.Statut == r.Statut)
                    && (r.StatutList is not { Count: > 0 } || r.StatutList.Contains(f.Statut))
                    && InRange(f.DateDocument, r.DateFrom, r.DateTo) && InRange(f.DateEcheance, r.DateEcheanceFrom, r.DateEcheanceTo)
                    && (r.ExportId == null || f.ExportId == r.ExportId)
                    && (r.IsExported == null || (f.ExportId != null) == r.IsExported))
                .Select(f => FactureRow(store, f, ledger));
            return ErpApiServer.Page<FactureSearchResponse, FactureToList>(r, rows, f => [f.NumeroDocument, f.EntityName, f.EntityCode, f.EntityCity]);
        });

        app.MapGet(Route(c, ERPRoutes.Facture_GetForEdit), (int factureId, Store store)
            => store.Of<FactureToEdit>().Get(factureId) is { } f ? Results.Ok(f) : ErpApiServer.NotFound("Facture introuvable."));

        app.MapGet(Route(c, ERPRoutes.Facture_GetForArchive), (int saleDocumentId, Store store)
            => store.Of<FactureToEdit>().Get(saleDocumentId) is { EbpId: not null } f ? Results.Ok(f) : ErpApiServer.NotFound("Facture d'archive introuvable."));

        app.MapPost(Route(c, ERPRoutes.Facture_Edit), (FactureToEdit f, Store store)
            => FactureError(store, f, generating: false) ?? Results.Ok(SaveFacture(store, f)));

        app.MapPost(Route(c, ERPRoutes.Facture_Delete), (DeleteRequest r, Store store) =>
        {
            var f = store.Of<FactureToEdit>().Get(r.Id);
            if (f == null) return Results.Ok(DeleteResult.NotFound);
            var ledger = Ledger.Of(store);
            if (f.NumeroDocument != null || f.ExportId != null || ledger.PaymentsOf(f.Id).Any() || ledger.Relances.Any(x => x.FactureId == f.Id))
                return Results.Ok(DeleteResult.InUse);
            return Results.Ok(store.Of<FactureToEdit>().Delete(r.Id) ? DeleteResult.Success : DeleteResult.NotFound);
        });

        app.MapPost(Route(c, ERPRoutes.Facture_LinkFile), (FactureFileRequest r, Store store) => LinkFactureFile(store, r, true));
        app.MapPost(Route(c, ERPRoutes.Facture_UnlinkFile), (FactureFileRequest r, Store store) => LinkFactureFile(store, r, false));

        app.MapPost(Route(c, ERPRoutes.Facture_Generate), (FactureGenerateRequest r, Store store) =>
        {
            var f = r.ItemToSave;
            if (f == null) return ErpApiServer.BadRequest("Aucune facture à générer.");
            if (FactureError(store, f, generating: true) is { } error) return error;
            var type = f.DocumentType == (short)DocumentType.Avoir ? DocumentType.Avoir : DocumentType.Facture;
            var (number, numberError) = NextNumber(store, f.CompanyId, type, f.DateDocument == default ? DateTime.Today : f.DateDocument);
            if (number == null) return ErpApiServer.BadRequest(numberError!);
            if (f.Statut == StatutFacture.EnAttente) f.Statut = StatutFacture.Envoye;
            int id = SaveFacture(store, f, number);
            var pdf = FacturePdf(store, f);
            AttachPdf(store, f.Attachments, number, pdf);
            store.Of<FactureToEdit>().Save(f);
            return Results.Ok(new FactureGenerateResponse { OriginalReportData = pdf, NewFactureNumber = number, SavedItemId = id });
        });

        app.MapPost(Route(c, ERPRoutes.Facture_PrintPreview), (FacturePrintPreviewRequest r, Store store)
            => r.ItemToPrint == null ? ErpApiServer.BadRequest("Aucune facture à prévisualiser.")
                : Results.Ok(new FacturePrintPreviewResponse { ReportData = FacturePdf(store, r.ItemToPrint) }));
    }

    /// <summary>Why the invoice or credit note cannot be saved (or generated), or null.</summary>
    private static IResult? FactureError(Store store, FactureToEdit f, bool generating)
    {
        if (!CompanyExists(store, f.CompanyId)) return ErpApiServer.BadRequest("Société inconnue.");
        if (f.DocumentType is not ((short)DocumentType.Facture or (short)DocumentType.Avoir)) return ErpApiServer.BadRequest("Type de document invalide : une facture (2) ou un avoir (3) est attendu.");
        var stored = f.Id > 0 ? store.Of<FactureToEdit>().Get(f.Id.Value) : null;
        if (f.Id > 0 && stored == null) return ErpApiServer.NotFound("Facture introuvable.");
        if (!generating) return null;
        if (stored?.NumeroDocument != null) return ErpApiServer.BadRequest($"Le document {stored.NumeroDocument} est déjà généré.");
        return null;
    }

    /// <summary>Stores the document with its lines; the number, export stamp and attachments stay the stored ones (a number is
    /// given only by generation) and the paid amount comes from the payments. Returns the id.</summary>
    private static int SaveFacture(Store store, FactureToEdit f, string? number = null)
    {
        var stored = f.Id > 0 ? store.Of<FactureToEdit>().Get(f.Id.Value) : null;
        f.NumeroDocument = number ?? stored?.NumeroDocument ?? (f.EbpId != null ? f.NumeroDocument : null);
        f.ExportId = stored?.ExportId;
        if (stored != null) f.Attachments = stored.Attachments;
        if (f.DateDocument == default) f.DateDocument = DateTime.Today;
        int id = store.Of<FactureToEdit>().Save(f);
        NumberRows(f.Lignes, l => l.Id, (l, i) => l.Id = i);
        NumberRows(f.TableTva, t => t.Id, (t, i) => t.Id = i);
        f.Lignes.ForEach(l => l.FactureId = id);
        f.TableTva.ForEach(t => t.FactureId = id);
        Settle(f, Ledger.Of(store));
        return store.Of<FactureToEdit>().Save(f);
    }

    /// <summary>Paid amount, net to pay and payment status from the payments settling the document.</summary>
    private static void Settle(FactureToEdit f, Ledger ledger)
    {
        decimal paid = ledger.PaymentsOf(f.Id).Sum(p => p.Montant);
        (f.MontantDejaPaye, f.NetAPayer) = (paid, f.TotalTTC - paid);
        if (paid > 0) f.Statut = paid >= f.TotalTTC ? StatutFacture.Payee : StatutFacture.PartiellemendPayee;
        else if (f.Statut is StatutFacture.Payee or StatutFacture.PartiellemendPayee) f.Statut = f.NumeroDocument == null ? StatutFacture.EnAttente : StatutFacture.Envoye;
    }

    private static IResult LinkFactureFile(Store store, FactureFileRequest r, bool link)
    {
        var f = store.Of<FactureToEdit>().Get(r.FactureId);
        if (f == null) return ErpApiServer.NotFound("Facture introuvable.");
        if (!FileEndpoints.Link(store, f.Attachments, r.AppFileId, link)) return ErpApiServer.NotFound("Fichier introuvable.");
        store.Of<FactureToEdit>().Save(f);
        return Results.Ok(true);
    }

    private static FactureToList FactureRow(Store store, FactureToEdit f, Ledger ledger)
    {
        var entity = Entity(store, f.EntityId);
        var payments = ledger.PaymentsOf(f.Id).ToList();
        var row = new FactureToList
        {
            Id = f.Id!.Value, CompanyId = f.CompanyId, EbpId = f.EbpId, NumeroDocument = f.NumeroDocument, DateDocument = f.DateDocument, DateEcheance = f.DateEcheance,
            EntityId = f.EntityId, EntityName = entity?.Name, EntityCode = entity?.EbpId, EntityCity = Address(store, entity)?.City,
            TotalHT = f.TotalHT, TotalTTC = f.TotalTTC, DocumentType = f.DocumentType, Statut = f.Statut, DealId = f.DealId, ExportId = f.ExportId,
            IsEbpArchive = f.EbpId != null, IsDownPayment = f.IsDownPayment,
            Reglement_MontantTotal = payments.Count == 0 ? null : payments.Sum(p => p.Montant),
            Reglement_LastDate = payments.Count == 0 ? null : payments.Max(p => p.DateReglement)
        };
        row.LastRegulationDate = row.Reglement_LastDate;
        var last = ledger.Relances.Where(x => x.FactureId == f.Id).MaxBy(x => x.DateEnvoi);
        var lastLevel = ledger.Levels.FirstOrDefault(p => p.Id == last?.RelanceParametresId);
        if (last != null) row.LastDunningInfo = $"{Day(last.DateEnvoi)} - Niv. {lastLevel?.Niveau} - {lastLevel?.Titre}";
        // The next level not yet sent whose delay after the due date has passed, for a generated invoice still owing.
        bool owing = f.DocumentType == (short)DocumentType.Facture && f.NumeroDocument != null && f.DateEcheance != null
            && f.Statut is not (StatutFacture.Payee or StatutFacture.Annulee) && row.NetAPayer > 0;
        var due = owing ? ledger.Levels.Where(p => p.Niveau > (lastLevel?.Niveau ?? 0) && f.DateEcheance!.Value.Date.AddDays(p.DelaiJours) <= DateTime.Today).MinBy(p => p.Niveau) : null;
        (row.DunningLevelToApply, row.DunningTitleToApply) = (due?.Niveau, due?.Titre);
        return row;
    }

    private static byte[] FacturePdf(Store store, FactureToEdit f)
    {
        var lines = new List<string> { $"Date : {Day(f.DateDocument)}", $"Échéance : {Day(f.DateEcheance)}" };
        lines.AddRange(Party(store, "Client", f.EntityId, f.EntityEntete));
        foreach (var (label, value) in new[] { ("Commande", f.ReferenceCommande), ("Contrat", f.ReferenceContrat), ("Projet", f.ReferenceProjet), ("Bon de livraison", f.NumeroBonLivraison), ("Objet", f.Objet) })
            if (!string.IsNullOrWhiteSpace(value)) lines.Add($"{label} : {value}");
        lines.Add("");
        lines.AddRange(f.Lignes.OrderBy(l => l.LineIndex)
            .Select(l => LinePrint(l.IsTitle, l.LineLevelText, null, l.DescomClear ?? l.Descom, l.Quantite, l.Unite, l.PrixUnitaireHT, l.MontantHT, l.IsOptional)));
        lines.AddRange(f.TableTva.Select(t => $"TVA {Rate(t.Taux)} sur {Pdf.Money(t.BaseHT)} : {Pdf.Money(t.MontantTva)}"));
        lines.AddRange(TotalsPrint(f.TotalHT, f.TotalTVA, f.TotalTTC));
        lines.Add($"Déjà payé : {Pdf.Money(f.MontantDejaPaye)}");
        lines.Add($"Net à payer : {Pdf.Money(f.TotalTTC - f.MontantDejaPaye)}");
        foreach (var value in new[] { f.ConditionsReglement, f.PenalitesRetard, f.IndemniteRecouvrement, f.CommentaireGlobal })
            lines.AddRange(TextLines(value));
        if (!string.IsNullOrWhiteSpace(f.Iban)) lines.Add($"IBAN : {f.Iban}  BIC : {f.Bic}");
        string kind = f.DocumentType == (short)DocumentType.Avoir ? "Avoir" : "Facture";
        return Pdf.Build($"{kind} {f.NumeroDocument ?? "(brouillon)"}", lines);
    }
}
