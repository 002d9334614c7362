// Stand-in for the ERP API server: deals, their observations, attachments and nearby deals.
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

public static partial class TechniqueEndpoints
{
    public record DealLinkRequest(int DealId, int AppFileId);

    private static void MapDeals(WebApplication app)
    {
        const string c = ERPRoutes.DealController;

        app.MapPost(Route(c, ERPRoutes.Deal_Search), (DealSearchRequest request, Store store) =>
            ErpApiServer.Page<DealSearchResponse, DealToList>(request,
                store.Of<DealToEdit>().All().Where(d => d.CompanyId == request.CompanyId && In(request.DealIdsToSearch, d.Id))
                    .Select(d => DealRow<DealToList>(store, d)),
                d => [d.Caption, d.EbpId, d.MainCustomerName]));

        app.MapGet(Route(c, ERPRoutes.Deal_GetForEdit), (int dealId, Store store) =>
        {
            var deal = store.Of<DealToEdit>().Get(dealId);
            if (deal == null) return ErpApiServer.NotFound("Affaire introuvable.");
            foreach (var actor in deal.Actors) actor.EntityName = EntityName(store, actor.EntityId) ?? actor.EntityName;
            return Results.Ok(deal);
        });

        app.MapPost(Route(c, ERPRoutes.Deal_Edit), (DealToEdit deal, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(deal.Caption)) return ErpApiServer.BadRequest("Le libellé de l'affaire est obligatoire.");
            if (store.Of<AppCompanyToEdit>().Get(deal.CompanyId) == null) return ErpApiServer.BadRequest("Société inconnue.");
            var saved = deal.Id > 0 ? store.Of<DealToEdit>().Get(deal.Id.Value) : null;
            if (deal.Id > 0 && saved == null) return ErpApiServer.NotFound("Affaire introuvable.");
            // Attachments change only through deallinkfile / dealunlinkfile.
            deal.Attachments = saved?.Attachments ?? [];
            int nextActorId = deal.Actors.Select(a => a.Id).DefaultIfEmpty().Max() + 1;
            foreach (var actor in deal.Actors.Where(a => a.Id <= 0)) actor.Id = nextActorId++;
            return Results.Ok(store.Of<DealToEdit>().Save(deal));
        });

        app.MapPost(Route(c, ERPRoutes.Deal_Delete), (DeleteRequest request, Store store) =>
        {
            int id = request.Id;
            if (store.Of<DealToEdit>().Get(id) == null) return DeleteResult.NotFound;
            if (store.Of<DevisToEdit>().All().Any(d => d.DealId == id) || store.Of<FactureToEdit>().All().Any(f => f.DealId == id)
                || store.Of<ContractToEdit>().All().Any(k => k.DealId == id) || store.Of<InterventionToEdit>().All().Any(i => i.Deal?.Id == id))
                return DeleteResult.InUse;
            foreach (var observation in store.Of<DealObservationToEdit>().All().Where(o => o.DealId == id))
                store.Of<DealObservationToEdit>().Delete(observation.Id!.Value);
            store.Of<DealToEdit>().Delete(id);
            return DeleteResult.Success;
        });

        app.MapPost(Route(c, ERPRoutes.Deal_LinkFile), (DealLinkRequest r, Store store) =>
            Link<DealToEdit>(store, r.DealId, r.AppFileId, true, d => d.Attachments, "Affaire introuvable."));
        app.MapPost(Route(c, ERPRoutes.Deal_UnlinkFile), (DealLinkRequest r, Store store) =>
            Link<DealToEdit>(store, r.DealId, r.AppFileId, false, d => d.Attachments, "Affaire introuvable."));

        app.MapGet(Route(c, ERPRoutes.Deal_GetNearby), (int dealId, double radiusInKm, Store store) =>
        {
            var deal = store.Of<DealToEdit>().Get(dealId);
            if (deal == null) return ErpApiServer.NotFound("Affaire introuvable.");
            if (Site(store, deal) is not { } origin) return ErpApiServer.BadRequest("L'adresse de chantier de l'affaire n'est pas géolocalisée.");
            var nearby = store.Of<DealToEdit>().All().Where(d => d.CompanyId == deal.CompanyId && d.Id != dealId)
                .Select(d => (Deal: d, Site: Site(store, d))).Where(x => x.Site != null)
                .Select(x =>
                {
                    var row = DealRow<DealNearbyResult>(store, x.Deal);
                    (double lat, double lon) = x.Site!.Value;
                    (row.Latitude, row.Longitude, row.DistanceKm) = ((decimal)lat, (decimal)lon, DistanceKm(origin, (lat, lon)));
                    return row;
                })
                .Where(r => r.DistanceKm <= radiusInKm).OrderBy(r => r.DistanceKm).ToList();
            return Results.Ok(nearby);
        });

        app.MapGet(Route(c, ERPRoutes.DealObservations_GetByDealId), (int dealId, Store store) =>
        {
            if (store.Of<DealToEdit>().Get(dealId) == null) return ErpApiServer.NotFound("Affaire introuvable.");
            return Results.Ok(store.Of<DealObservationToEdit>().All().Where(o => o.DealId == dealId)
                .Select(o => As<DealObservationToList>(WithAuthor(store, o))).OrderByDescending(o => o.DateObs).ToList());
        });

        app.MapGet(Route(c, ERPRoutes.DealObservation_GetForEdit), (int id, Store store) =>
            store.Of<DealObservationToEdit>().Get(id) is { } observation
                ? Results.Ok(WithAuthor(store, observation)) : ErpApiServer.NotFound("Observation introuvable."));

        app.MapPost(Route(c, ERPRoutes.DealObservation_Edit), (DealObservationToEdit observation, Store store, HttpContext ctx) =>
        {
            if (string.IsNullOrWhiteSpace(observation.Observation)) return ErpApiServer.BadRequest("L'observation est vide.");
            if (store.Of<DealToEdit>().Get(observation.DealId) == null) return ErpApiServer.NotFound("Affaire introuvable.");
            if (observation.Id > 0 && store.Of<DealObservationToEdit>().Get(observation.Id.Value) == null) return ErpApiServer.NotFound("Observation introuvable.");
            if (observation.UserId == 0) observation.UserId = Security.CurrentSession(ctx).UserId;
            return Results.Ok(store.Of<DealObservationToEdit>().Save(WithAuthor(store, observation)));
        });

        app.MapDelete(Route(c, ERPRoutes.DealObservation_Delete), (int id, Store store) =>
            store.Of<DealObservationToEdit>().Delete(id) ? Results.Ok(true) : ErpApiServer.NotFound("Observation introuvable."));
    }

    private static DealObservationToEdit WithAuthor(Store store, DealObservationToEdit observation)
    {
        if (store.Of<AppUserToEdit>().Get(observation.UserId) is { } user) observation.UserFullName = FullName(user);
        return observation;
    }

    /// <summary>Coordinates of the deal's site address; null when not geocoded.</summary>
    private static (double Lat, double Lon)? Site(Store store, DealToEdit deal)
    {
        var address = deal.AddressId_Chantier is int id ? store.Of<AddressToEdit>().Get(id) : null;
        return address is { Latitude: double lat, Longitude: double lon } ? (lat, lon) : null;
    }

    /// <summary>Great-circle distance (haversine) in kilometres.</summary>
    private static double DistanceKm((double Lat, double Lon) a, (double Lat, double Lon) b)
    {
        static double Rad(double deg) => deg * Math.PI / 180;
        double h = Math.Pow(Math.Sin(Rad(b.Lat - a.Lat) / 2), 2) + Math.Cos(Rad(a.Lat)) * Math.Cos(Rad(b.Lat)) * Math.Pow(Math.Sin(Rad(b.Lon - a.Lon) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }
}
