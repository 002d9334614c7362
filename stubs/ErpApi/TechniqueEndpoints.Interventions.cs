// Stand-in for the ERP API server: interventions and their planning, one stored record seen as an edit, a list row or a planning row.
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

public static partial class TechniqueEndpoints
{
    private static void MapInterventions(WebApplication app)
    {
        const string c = ERPRoutes.InterventionController;

        app.MapPost(Route(c, ERPRoutes.Interventions_Search), (InterventionSearchRequest request, Store store) =>
            ErpApiServer.Page<InterventionSearchResponse, InterventionToList>(request,
                Interventions(store, request, request.CompanyId, request.StartDate, request.EndDate, request.UsersIds)
                    .Where(i => request.DealId == null || i.Deal?.Id == request.DealId).Select(i => View<InterventionToList>(store, i)),
                i => [i.Deal?.Caption, i.Deal?.MainCustomerName, i.Observations, i.A_Faire, i.SelectedUsers_Display]));

        app.MapGet(Route(c, ERPRoutes.Intervention_GetForEdit), (int interventionId, Store store) =>
        {
            if (store.Of<InterventionToEdit>().Get(interventionId) is not { } intervention) return ErpApiServer.NotFound("Intervention introuvable.");
            intervention.Deal = DealRow(store, intervention.Deal?.Id);
            if (intervention.DevisId is int devisId && store.Of<DevisToEdit>().Get(devisId) is { } devis)
                (intervention.NumDevis, intervention.EtatDevis) = (devis.NumeroDevis, (short)devis.Statut);
            if (intervention.FactureId is int factureId && store.Of<FactureToEdit>().Get(factureId) is { } facture)
                (intervention.NumFacture, intervention.EtatFacture) = (facture.NumeroDocument, (short)facture.Statut);
            return Results.Ok(intervention);
        });

        app.MapPost(Route(c, ERPRoutes.Intervention_Edit), (InterventionToEdit intervention, Store store) =>
        {
            if (intervention.Id > 0 && store.Of<InterventionToEdit>().Get(intervention.Id.Value) == null) return ErpApiServer.NotFound("Intervention introuvable.");
            return SaveIntervention(store, intervention);
        });

        app.MapPost(Route(c, ERPRoutes.InterventionsToPlan_Search), (InterventionToPlanSearchRequest request, Store store) =>
            ErpApiServer.Page<InterventionToPlanSearchResponse, InterventionToPlan>(request,
                Interventions(store, request, request.CompanyId, request.StartDate, request.EndDate, request.UsersIds)
                    .Where(i => (i.Date_Planifiee_Debut != null) == request.IsPlaned).Select(i => View<InterventionToPlan>(store, i)),
                i => [i.Deal?.Caption, i.Deal?.MainCustomerName, i.Observations, i.A_Faire, i.SelectedUsers_Display]));

        app.MapGet(Route(c, ERPRoutes.InterventionToPlan_GetForEdit), (int interventionId, Store store) =>
            store.Of<InterventionToEdit>().Get(interventionId) is { } intervention
                ? Results.Ok(View<InterventionToPlan>(store, intervention)) : ErpApiServer.NotFound("Intervention introuvable."));

        app.MapPost(Route(c, ERPRoutes.InterventionToPlan_Edit), (InterventionToPlan plan, Store store) =>
        {
            if (store.Of<InterventionToEdit>().Get(plan.Id ?? 0) is not { } saved) return ErpApiServer.NotFound("Intervention introuvable.");
            // The planning view carries the users as rows and no quote or invoice link: those are taken from the stored record.
            var intervention = As<InterventionToEdit>(plan);
            intervention.SelectedUserIds = plan.SelectedUsers?.Select(u => u.Id).Distinct().ToList() ?? [];
            intervention.ResponsableUserId = plan.ResponsableUser?.Id ?? plan.SelectedUsers?.FirstOrDefault(u => u.IsResponsable == true)?.Id;
            (intervention.DevisId, intervention.FactureId, intervention.Facture_Attente) = (saved.DevisId, saved.FactureId, saved.Facture_Attente);
            return SaveIntervention(store, intervention);
        });
    }

    private static IResult SaveIntervention(Store store, InterventionToEdit intervention)
    {
        if (DealRow(store, intervention.Deal?.Id) is not { } deal) return ErpApiServer.BadRequest("Choisissez l'affaire de l'intervention.");
        intervention.SelectedUserIds = (intervention.SelectedUserIds ?? []).Distinct().ToList();
        if (intervention.SelectedUserIds.Append(intervention.ResponsableUserId ?? 0).Any(id => id != 0 && store.Of<AppUserToEdit>().Get(id) == null))
            return ErpApiServer.BadRequest("Technicien inconnu.");
        if (intervention.Date_Planifiee_Fin < intervention.Date_Planifiee_Debut) return ErpApiServer.BadRequest("La fin planifiée précède le début.");
        intervention.Deal = deal;
        (intervention.NumDevis, intervention.EtatDevis, intervention.NumFacture, intervention.EtatFacture) = (null, null, null, null);
        return Results.Ok(store.Of<InterventionToEdit>().Save(intervention));
    }

    /// <summary>The company's interventions (through their deal) filtered by activity, period and technicians.</summary>
    private static IEnumerable<InterventionToEdit> Interventions(Store store, BaseSearchRequest request,
        int? companyId, DateTime? start, DateTime? end, List<int>? userIds)
        => store.Of<InterventionToEdit>().All().Where(i =>
            (companyId == null || DealRow(store, i.Deal?.Id)?.CompanyId == companyId)
            && (request.IsActive == null || i.IsActive == request.IsActive)
            && InPeriod(i, start, end)
            && (userIds is not { Count: > 0 } || (i.SelectedUserIds ?? []).Any(userIds.Contains)));

    /// <summary>Whether the intervention's planned span (or its date of intervention) meets the period; any when no bound is given.</summary>
    private static bool InPeriod(InterventionToEdit i, DateTime? start, DateTime? end)
    {
        if (start == null && end == null) return true;
        var from = i.Date_Planifiee_Debut ?? i.Date_Intervention;
        var to = i.Date_Planifiee_Fin ?? from;
        return from != null && (end == null || from <= DateOnly.FromDateTime(end.Value)) && (start == null || to >= DateOnly.FromDateTime(start.Value));
    }

    /// <summary>The stored intervention as a list or planning row: the deal and the technicians read from their records.</summary>
    private static T View<T>(Store store, InterventionToEdit i) where T : class
    {
        var view = As<T>(i);
        var users = (i.SelectedUserIds ?? []).Select(id => store.Of<AppUserToEdit>().Get(id)).OfType<AppUserToEdit>()
            .Select(u => new InterventionUserToList { Id = u.Id!.Value, InterventionId = i.Id, FirstName = u.FirstName, LastName = u.LastName, IsActive = u.IsActive, IsResponsable = u.Id == i.ResponsableUserId })
            .ToList();
        var responsable = i.ResponsableUserId is int r && store.Of<AppUserToEdit>().Get(r) is { } u
            ? new InterventionUserToList { Id = r, InterventionId = i.Id, FirstName = u.FirstName, LastName = u.LastName, IsActive = u.IsActive, IsResponsable = true } : null;
        var deal = DealRow(store, i.Deal?.Id);
        switch (view)
        {
            case InterventionToList row: (row.Deal, row.SelectedUsers, row.ResponsableUser) = (deal, users, responsable); break;
            case InterventionToPlan row: (row.Deal, row.SelectedUsers, row.ResponsableUser) = (deal, users, responsable); break;
        }
        return view;
    }
}
