// Stand-in for the ERP API server: deals, contracts, interventions and the planning (shared helpers).
using System.Text.Json;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.DTO;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.Api;

public static partial class TechniqueEndpoints
{
    private const string CustomerActor = "Customer";

    public static void Map(WebApplication app)
    {
        MapDeals(app);
        MapContracts(app);
        MapInterventions(app);
    }

    private static string Route(string controller, string action) => "/" + Routes.Combine(controller, action);

    /// <summary>A copy of the source as another model: the properties of the same name are carried over.</summary>
    private static T As<T>(object source) => JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(source, source.GetType(), Store.Json), Store.Json)!;

    /// <summary>True when no id list is given or the id is in it.</summary>
    private static bool In(List<int>? ids, int? id) => ids is not { Count: > 0 } || id is int i && ids.Contains(i);

    private static string? EntityName(Store store, int? entityId) => entityId is int id ? store.Of<EntityToEdit>().Get(id)?.Name : null;

    private static string FullName(AppUserToEdit user) => $"{user.FirstName} {user.LastName}".Trim();

    /// <summary>The deal as a list row, its main customer being the first customer actor's entity.</summary>
    private static T DealRow<T>(Store store, DealToEdit deal) where T : DealToList
    {
        var row = As<T>(deal);
        var customer = deal.Actors.FirstOrDefault(a => a.ActorType == CustomerActor && a.EntityId != null);
        row.MainCustomerName = customer == null ? null : EntityName(store, customer.EntityId) ?? customer.EntityName;
        return row;
    }

    private static DealToList? DealRow(Store store, int? dealId)
        => dealId is int id && store.Of<DealToEdit>().Get(id) is { } deal ? DealRow<DealToList>(store, deal) : null;

    /// <summary>Adds or removes a stored file in the attachments of the owner row.</summary>
    private static IResult Link<T>(Store store, int id, int appFileId, bool link, Func<T, List<AppFileInfoToList>> attachments, string missing) where T : class
    {
        var row = store.Of<T>().Get(id);
        if (row == null) return ErpApiServer.NotFound(missing);
        if (!FileEndpoints.Link(store, attachments(row), appFileId, link)) return ErpApiServer.NotFound("Fichier introuvable.");
        store.Of<T>().Save(row);
        return Results.Ok(true);
    }
}
