// Stand-in for the ERP API server: maintenance contracts, their lines, attachments and print preview.
using System.Globalization;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

public static partial class TechniqueEndpoints
{
    public record ContractLinkRequest(int ContractId, int AppFileId);

    private static void MapContracts(WebApplication app)
    {
        const string c = ERPRoutes.ContractController;

        app.MapPost(Route(c, ERPRoutes.Contract_Search), (ContractSearchRequest request, Store store) =>
            ErpApiServer.Page<ContractSearchResponse, ContractToList>(request,
                store.Of<ContractToEdit>().All()
                    .Where(k => k.CompanyId == request.CompanyId && In(request.ContractIdsToSearch, k.Id)
                        && (request.EntityId == null || k.EntityId == request.EntityId) && (request.DealId == null || k.DealId == request.DealId))
                    .Select(k =>
                    {
                        var row = As<ContractToList>(k);
                        (row.EntityName, row.DealCaption) = (EntityName(store, k.EntityId), DealRow(store, k.DealId)?.Caption);
                        return row;
                    }),
                k => [k.Caption, k.EbpId, k.EntityName, k.DealCaption]));

        app.MapGet(Route(c, ERPRoutes.Contract_GetForEdit), (int contractId, Store store) =>
            store.Of<ContractToEdit>().Get(contractId) is { } contract ? Results.Ok(contract) : ErpApiServer.NotFound("Contrat introuvable."));

        app.MapPost(Route(c, ERPRoutes.Contract_Edit), (ContractToEdit contract, Store store) =>
        {
            if (store.Of<AppCompanyToEdit>().Get(contract.CompanyId) == null) return ErpApiServer.BadRequest("Société inconnue.");
            if (contract.EntityId == null) return ErpApiServer.BadRequest("Le client du contrat est obligatoire.");
            if (contract.DealId is int dealId && store.Of<DealToEdit>().Get(dealId)?.CompanyId != contract.CompanyId)
                return ErpApiServer.BadRequest("Affaire inconnue pour cette société.");
            var saved = contract.Id > 0 ? store.Of<ContractToEdit>().Get(contract.Id.Value) : null;
            if (contract.Id > 0 && saved == null) return ErpApiServer.NotFound("Contrat introuvable.");
            // Attachments change only through contractlinkfile / contractunlinkfile.
            contract.Attachments = saved?.Attachments ?? [];
            contract.Id = store.Of<ContractToEdit>().Save(contract);
            int nextLineId = contract.Lines.Select(l => l.Id ?? 0).DefaultIfEmpty().Max() + 1;
            foreach (var line in contract.Lines)
                (line.Id, line.ContractId, line.CompanyId) = (line.Id > 0 ? line.Id : nextLineId++, contract.Id, contract.CompanyId);
            return Results.Ok(store.Of<ContractToEdit>().Save(contract));
        });

        app.MapPost(Route(c, ERPRoutes.Contract_Delete), (DeleteRequest request, Store store) =>
        {
            if (store.Of<ContractToEdit>().Get(request.Id) == null) return DeleteResult.NotFound;
            if (store.Of<FactureToEdit>().All().Any(f => f.ContractId == request.Id)) return DeleteResult.InUse;
            store.Of<ContractToEdit>().Delete(request.Id);
            return DeleteResult.Success;
        });

        app.MapPost(Route(c, ERPRoutes.Contract_LinkFile), (ContractLinkRequest r, Store store) =>
            Link<ContractToEdit>(store, r.ContractId, r.AppFileId, true, k => k.Attachments, "Contrat introuvable."));
        app.MapPost(Route(c, ERPRoutes.Contract_UnlinkFile), (ContractLinkRequest r, Store store) =>
            Link<ContractToEdit>(store, r.ContractId, r.AppFileId, false, k => k.Attachments, "Contrat introuvable."));

        app.MapPost(Route(c, ERPRoutes.Contract_PrintPreview), (ContractPrintPreviewRequest request, Store store) =>
            request.ItemToPrint is { } contract
                ? Results.Ok(new ContractPrintPreviewResponse { ReportData = Pdf.Build("Contrat de maintenance", ContractLines(store, contract)) })
                : ErpApiServer.BadRequest("Aucun contrat à imprimer."));
    }

    /// <summary>The printed contract: number, date, customer, period, lines and totals.</summary>
    private static IEnumerable<string> ContractLines(Store store, ContractToEdit contract)
    {
        var fr = CultureInfo.GetCultureInfo("fr-FR");
        string Day(DateTime? d) => d?.ToString("dd/MM/yyyy", fr) ?? "-";
        yield return $"Contrat n° {contract.EbpId ?? "(non enregistré)"} du {Day(contract.DateSignature ?? contract.StartDate ?? DateTime.Today)}";
        yield return $"Client : {EntityName(store, contract.EntityId) ?? "-"}";
        yield return $"Objet : {contract.Caption}";
        yield return $"Période : du {Day(contract.StartDate)} au {Day(contract.EndDate)}, facturation {contract.BillingPeriodicity ?? "-"}";
        yield return "";
        foreach (var line in contract.Lines)
            yield return $"{line.Description} : {line.Quantity.ToString("0.##", fr)} x {Pdf.Money(line.UnitPriceHt)} = {Pdf.Money(line.Quantity * line.UnitPriceHt)}";
        yield return "";
        yield return $"Total HT : {Pdf.Money(contract.Lines.Sum(l => l.Quantity * l.UnitPriceHt))}";
        if (contract.PrixAnnuelHt != null) yield return $"Prix annuel HT : {Pdf.Money(contract.PrixAnnuelHt)}";
    }
}
