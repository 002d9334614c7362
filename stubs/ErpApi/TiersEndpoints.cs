// Stand-in for the ERP API server: third parties (entities) with their addresses and contacts.
using System.Text.Json;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

/// <summary>
/// Entities are stored without their addresses and contacts: those live in their own tables, keyed
/// by EntityId, and an entity's lists are built from them on reading.
/// </summary>
public static partial class TiersEndpoints
{
    public record EntityFileRequest(int EntityId, int AppFileId);

    public static void Map(WebApplication app)
    {
        MapEntities(app);
        MapAddresses(app);
        MapContacts(app);
        MapArticles(app);
    }

    private static string Route(string controller, string action) => "/" + Routes.Combine(controller, action);

    /// <summary>Copies the same-named properties of a row into another shape (edit row → list row).</summary>
    private static T Copy<T>(object row) => JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(row, row.GetType(), Store.Json), Store.Json)!;

    private static List<AddressToEdit> AddressesOf(Store store, int entityId) => store.Of<AddressToEdit>().All().Where(a => a.EntityId == entityId).OrderBy(a => a.Id).ToList();
    private static List<ContactToEdit> ContactsOf(Store store, int entityId) => store.Of<ContactToEdit>().All().Where(c => c.EntityId == entityId).OrderBy(c => c.Id).ToList();

    private static EntityToList ToList(EntityToEdit entity, IEnumerable<AddressToEdit> addresses, IEnumerable<ContactToEdit> contacts)
    {
        var address = addresses.OrderByDescending(a => a.IsMainInvoicing).ThenByDescending(a => a.IsMainContractor).ThenByDescending(a => a.IsMainDelivery).ThenBy(a => a.Id).FirstOrDefault();
        var contact = contacts.OrderByDescending(c => c.IsMainInvoicing).ThenByDescending(c => c.IsMainDelivery).ThenBy(c => c.Id).FirstOrDefault();
        var row = Copy<EntityToList>(entity);
        row.MainContactName = contact == null ? null : $"{contact.FirstName} {contact.Name}".Trim();
        row.MainAddressCity = address?.City;
        row.MainAddressZipCode = address?.ZipCode;
        return row;
    }

    /// <summary>Whether a deal, quote, invoice or contract points at the entity or at one of its addresses.</summary>
    private static bool EntityInUse(Store store, int entityId)
    {
        var addressIds = AddressesOf(store, entityId).Select(a => (int?)a.Id).ToHashSet();
        return store.Of<DealToEdit>().All().Any(d => d.Actors?.Any(a => a.EntityId == entityId) == true || AddressInUse(d, addressIds))
            || store.Of<DevisToEdit>().All().Any(d => d.EntityId_Contractant == entityId || d.EntityId_Facture == entityId || d.EntityId_Livraison == entityId || AddressInUse(d, addressIds))
            || store.Of<FactureToEdit>().All().Any(f => f.EntityId == entityId)
            || store.Of<ContractToEdit>().All().Any(c => c.EntityId == entityId || AddressInUse(c, addressIds));
    }

    private static bool AddressInUse(object document, HashSet<int?> addressIds) => document switch
    {
        DealToEdit d => addressIds.Contains(d.AddressId_Chantier) || addressIds.Contains(d.AddressId_Facturation) || addressIds.Contains(d.AddressId_DonneurOrdre),
        DevisToEdit d => addressIds.Contains(d.AddressId_Contractant) || addressIds.Contains(d.AddressId_Facture) || addressIds.Contains(d.AddressId_Livraison),
        ContractToEdit c => addressIds.Contains(c.AddressId),
        _ => false
    };

    /// <summary>Saves the address under its entity; a main flag it carries is taken off the entity's other addresses.</summary>
    private static int SaveAddress(Store store, AddressToEdit address, EntityToEdit entity)
    {
        (address.EntityId, address.CompanyId) = (entity.Id, entity.CompanyId);
        int id = store.Of<AddressToEdit>().Save(address);
        foreach (var other in AddressesOf(store, entity.Id!.Value).Where(o => o.Id != id
            && (address.IsMainContractor && o.IsMainContractor || address.IsMainInvoicing && o.IsMainInvoicing || address.IsMainDelivery && o.IsMainDelivery)))
        {
            other.IsMainContractor &= !address.IsMainContractor;
            other.IsMainInvoicing &= !address.IsMainInvoicing;
            other.IsMainDelivery &= !address.IsMainDelivery;
            store.Of<AddressToEdit>().Save(other);
        }
        return id;
    }

    /// <summary>Saves the contact under its entity; a main flag it carries is taken off the entity's other contacts.</summary>
    private static int SaveContact(Store store, ContactToEdit contact, EntityToEdit entity)
    {
        (contact.EntityId, contact.CompanyId) = (entity.Id, entity.CompanyId);
        int id = store.Of<ContactToEdit>().Save(contact);
        foreach (var other in ContactsOf(store, entity.Id!.Value).Where(o => o.Id != id
            && (contact.IsMainInvoicing && o.IsMainInvoicing || contact.IsMainDelivery && o.IsMainDelivery)))
        {
            other.IsMainInvoicing &= !contact.IsMainInvoicing;
            other.IsMainDelivery &= !contact.IsMainDelivery;
            store.Of<ContactToEdit>().Save(other);
        }
        return id;
    }

    /// <summary>Adds or removes an attachment on a stored row: 404 when the row or the file is missing.</summary>
    private static IResult LinkFile<T>(Store store, int id, int appFileId, bool link, Func<T, List<AppFileInfoToList>> attachments, string missing) where T : class
    {
        var row = store.Of<T>().Get(id);
        if (row == null) return ErpApiServer.NotFound(missing);
        if (!FileEndpoints.Link(store, attachments(row), appFileId, link)) return ErpApiServer.NotFound("Fichier introuvable.");
        store.Of<T>().Save(row);
        return Results.Ok(true);
    }

    private static void MapEntities(WebApplication app)
    {
        string E(string action) => Route(ERPRoutes.EntitiesController, action);

        app.MapPost(E(ERPRoutes.Entity_Search), (EntitySearchRequest request, Store store) =>
        {
            var addresses = store.Of<AddressToEdit>().All().ToLookup(a => a.EntityId);
            var contacts = store.Of<ContactToEdit>().All().ToLookup(c => c.EntityId);
            var rows = store.Of<EntityToEdit>().All()
                .Where(e => e.CompanyId == request.CompanyId
                    && (request.EbpTypeId == null || e.EbpTypeId == request.EbpTypeId)
                    && (request.ActiveState == null || e.ActiveState == request.ActiveState)
                    && (request.EntityIdsToSearch is not { Count: > 0 } || request.EntityIdsToSearch.Contains(e.Id!.Value)))
                .Select(e => ToList(e, addresses[e.Id], contacts[e.Id]));
            return ErpApiServer.Page<EntitySearchResponse, EntityToList>(request, rows, e => [e.Name, e.EbpId, e.Siret, e.MainAddressCity, e.MainAddressZipCode]);
        });

        app.MapGet(E(ERPRoutes.Entity_GetForEdit), (int entityId, Store store) =>
        {
            var entity = store.Of<EntityToEdit>().Get(entityId);
            if (entity == null) return ErpApiServer.NotFound("Tiers introuvable.");
            (entity.Addresses, entity.Contacts) = (AddressesOf(store, entityId), ContactsOf(store, entityId));
            return Results.Ok(entity);
        });

        // Nested addresses and contacts are saved as sent: those without an id are created, the others updated.
        app.MapPost(E(ERPRoutes.Entity_Edit), (EntityToEdit entity, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(entity.Name)) return ErpApiServer.BadRequest("Le nom du tiers est obligatoire.");
            EntityToEdit? stored = null;
            if (entity.Id > 0 && (stored = store.Of<EntityToEdit>().Get(entity.Id.Value)) == null) return ErpApiServer.NotFound("Tiers introuvable.");
            var (addresses, contacts) = (entity.Addresses ?? [], entity.Contacts ?? []);
            (entity.Addresses, entity.Contacts, entity.Attachments) = ([], [], stored?.Attachments ?? []);
            entity.Id = store.Of<EntityToEdit>().Save(entity);
            foreach (var address in addresses) SaveAddress(store, address, entity);
            foreach (var contact in contacts) SaveContact(store, contact, entity);
            return Results.Ok(entity.Id);
        });

        app.MapPost(E(ERPRoutes.Entity_Delete), (DeleteRequest request, Store store) =>
        {
            if (store.Of<EntityToEdit>().Get(request.Id) == null) return Results.Ok(DeleteResult.NotFound);
            if (EntityInUse(store, request.Id)) return Results.Ok(DeleteResult.InUse);
            AddressesOf(store, request.Id).ForEach(a => store.Of<AddressToEdit>().Delete(a.Id!.Value));
            ContactsOf(store, request.Id).ForEach(c => store.Of<ContactToEdit>().Delete(c.Id!.Value));
            store.Of<EntityToEdit>().Delete(request.Id);
            return Results.Ok(DeleteResult.Success);
        });

        app.MapPost(E(ERPRoutes.Entity_LinkFile), (EntityFileRequest request, Store store)
            => LinkFile<EntityToEdit>(store, request.EntityId, request.AppFileId, true, e => e.Attachments, "Tiers introuvable."));
        app.MapPost(E(ERPRoutes.Entity_UnlinkFile), (EntityFileRequest request, Store store)
            => LinkFile<EntityToEdit>(store, request.EntityId, request.AppFileId, false, e => e.Attachments, "Tiers introuvable."));
    }

    private static void MapAddresses(WebApplication app)
    {
        string E(string action) => Route(ERPRoutes.EntitiesController, action);

        // A general address counts as both an invoicing and a delivery address.
        app.MapPost(E(ERPRoutes.Address_Search), (AddressSearchRequest request, Store store) =>
            ErpApiServer.Page<AddressSearchResponse, AddressToList>(request, store.Of<AddressToEdit>().All()
                .Where(a => a.CompanyId == request.CompanyId && (request.EntityId == null || a.EntityId == request.EntityId)
                    && (request.EbpTypeId == null || a.EbpTypeId == (int)request.EbpTypeId || a.EbpTypeId == (int)AddressType.General && request.EbpTypeId != AddressType.General))
                .Select(Copy<AddressToList>),
                a => [a.Address1, a.Address2, a.ZipCode, a.City]));

        app.MapGet(E(ERPRoutes.Address_GetForEdit), (int addressId, Store store) =>
            store.Of<AddressToEdit>().Get(addressId) is { } address ? Results.Ok(address) : ErpApiServer.NotFound("Adresse introuvable."));

        app.MapPost(E(ERPRoutes.Address_Edit), (AddressToEdit address, Store store) =>
        {
            if (address.Id > 0 && store.Of<AddressToEdit>().Get(address.Id.Value) == null) return ErpApiServer.NotFound("Adresse introuvable.");
            var entity = address.EntityId is int entityId ? store.Of<EntityToEdit>().Get(entityId) : null;
            return entity == null ? ErpApiServer.BadRequest("L'adresse doit appartenir à un tiers existant.") : Results.Ok(SaveAddress(store, address, entity));
        });

        app.MapPost(E(ERPRoutes.Address_Delete), (DeleteRequest request, Store store) =>
        {
            if (store.Of<AddressToEdit>().Get(request.Id) == null) return ErpApiServer.NotFound("Adresse introuvable.");
            HashSet<int?> ids = [request.Id];
            if (store.Of<DealToEdit>().All().Any(d => AddressInUse(d, ids)) || store.Of<DevisToEdit>().All().Any(d => AddressInUse(d, ids)) || store.Of<ContractToEdit>().All().Any(c => AddressInUse(c, ids)))
                return ErpApiServer.BadRequest("Adresse utilisée par une affaire, un devis ou un contrat.");
            return Results.Ok(store.Of<AddressToEdit>().Delete(request.Id));
        });

        // The stored geocoded addresses whose street, zip code or city appear in the text; the best
        // matches (street over zip code over city) give the average of their coordinates.
        app.MapGet(E(ERPRoutes.Address_Geocode), (string? query, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(query)) return ErpApiServer.BadRequest("Adresse à géocoder vide.");
            bool Has(string? part) => !string.IsNullOrWhiteSpace(part) && query.Contains(part.Trim(), StringComparison.OrdinalIgnoreCase);
            var best = store.Of<AddressToEdit>().All().Where(a => a.Latitude != null && a.Longitude != null)
                .Select(a => (Address: a, Score: (Has(a.Address1) ? 4 : 0) + (Has(a.ZipCode) ? 2 : 0) + (Has(a.City) ? 1 : 0)))
                .Where(m => m.Score > 0).GroupBy(m => m.Score).MaxBy(g => g.Key);
            return best == null ? ErpApiServer.NotFound("Aucune coordonnée trouvée pour cette adresse.")
                : Results.Ok(new GeocodingResult { Latitude = best.Average(m => m.Address.Latitude!.Value), Longitude = best.Average(m => m.Address.Longitude!.Value) });
        });
    }

    private static void MapContacts(WebApplication app)
    {
        string E(string action) => Route(ERPRoutes.EntitiesController, action);

        app.MapPost(E(ERPRoutes.Contact_Search), (ContactSearchRequest request, Store store) =>
            ErpApiServer.Page<ContactSearchResponse, ContactToList>(request, store.Of<ContactToEdit>().All()
                .Where(c => c.CompanyId == request.CompanyId && (request.EntityId == null || c.EntityId == request.EntityId))
                .Select(Copy<ContactToList>),
                c => [c.Name, c.FirstName, c.Email, c.Phone, c.CellPhone]));

        app.MapGet(E(ERPRoutes.Contact_GetForEdit), (int contactId, Store store) =>
            store.Of<ContactToEdit>().Get(contactId) is { } contact ? Results.Ok(contact) : ErpApiServer.NotFound("Contact introuvable."));

        app.MapPost(E(ERPRoutes.Contact_Edit), (ContactToEdit contact, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(contact.Name) && string.IsNullOrWhiteSpace(contact.FirstName)) return ErpApiServer.BadRequest("Le nom du contact est obligatoire.");
            if (contact.Id > 0 && store.Of<ContactToEdit>().Get(contact.Id.Value) == null) return ErpApiServer.NotFound("Contact introuvable.");
            var entity = contact.EntityId is int entityId ? store.Of<EntityToEdit>().Get(entityId) : null;
            return entity == null ? ErpApiServer.BadRequest("Le contact doit appartenir à un tiers existant.") : Results.Ok(SaveContact(store, contact, entity));
        });

        app.MapPost(E(ERPRoutes.Contact_Delete), (DeleteRequest request, Store store) =>
            store.Of<ContactToEdit>().Delete(request.Id) ? Results.Ok(true) : ErpApiServer.NotFound("Contact introuvable."));
    }
}
