// Stand-in for the ERP API server: the company-register look-up ("PAPI"), by name, SIREN, SIRET or VAT number, over the companies and entities the store holds.
using System.Text.Json;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Model.DTO;
using AlteRo.ERP.Shared.Model;
using Microsoft.AspNetCore.Mvc;

namespace AlteRo.ERP.Api;

public static class PapiEndpoints
{
    /// <summary>The register answers in snake_case, as the public company register does.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
    private const int MaxPerPage = 25;

    public static void Map(WebApplication app)
    {
        app.MapGet("/papi/search", (string? q, [FromQuery(Name = "per_page")] int? perPage, Store store) =>
        {
            string term = (q ?? "").Replace(" ", "").ToUpperInvariant();
            if (term.Length < 3) return ErpApiServer.BadRequest("La recherche demande au moins 3 caractères.");
            if (term.StartsWith("FR") && term.Length == 13 && term[2..].All(char.IsAsciiDigit)) term = term[4..];
            bool isNumber = term.All(char.IsAsciiDigit);
            // Only the store's own companies and entities are searched: a term of digits must
            // equal a SIREN or an establishment's SIRET, and any other term must appear in the
            // name, whereas the public register searches every company it records.
            var found = Register(store)
                .Where(r => isNumber ? r.Siren == term || r.Siege?.Siret == term : r.NomComplet!.Contains(q!.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(r => r.NomComplet).ToList();
            var page = found.Take(Math.Clamp(perPage ?? 10, 1, MaxPerPage)).ToList();
            return Results.Json(new { Results = page, TotalResults = found.Count }, Json);
        });

        app.MapGet("/papi/siret/{siret}", (string siret, Store store) =>
        {
            if (siret.Length != 14 || !siret.All(char.IsAsciiDigit)) return ErpApiServer.BadRequest("Le SIRET doit compter 14 chiffres.");
            return Register(store).FirstOrDefault(r => r.Siege?.Siret == siret) is { } result
                ? Results.Json(result, Json)
                : ErpApiServer.NotFound("Aucun établissement pour ce SIRET.");
        });
    }

    /// <summary>The companies and the entities with a SIREN or SIRET, each once per establishment; an entity's establishment is its main address.</summary>
    private static IEnumerable<PAPICompanyResult> Register(Store store)
    {
        var addresses = store.Of<AddressToEdit>().All().ToLookup(a => a.EntityId);
        return store.Of<AppCompanyToEdit>().All().Select(c => Result(c.CompanyName, null, c.Siret, null))
            .Concat(store.Of<EntityToEdit>().All().Select(e => Result(e.Name, e.Siren, e.Siret,
                addresses[e.Id].Concat(e.Addresses ?? []).OrderByDescending(a => a.IsMainContractor).ThenByDescending(a => a.IsMainInvoicing).FirstOrDefault())))
            .Where(r => r.Siren != null && !string.IsNullOrWhiteSpace(r.NomComplet))
            .DistinctBy(r => (r.Siren, r.Siege?.Siret));
    }

    private static PAPICompanyResult Result(string? name, string? siren, string? siret, AddressToEdit? address)
    {
        string? Digits(string? s) => string.IsNullOrWhiteSpace(s) ? null : new string(s.Where(char.IsAsciiDigit).ToArray());
        siret = Digits(siret) is { Length: 14 } d ? d : null;
        siren = Digits(siren) is { Length: 9 } n ? n : siret?[..9];
        return new PAPICompanyResult
        {
            Siren = siren,
            NomComplet = name?.Trim(),
            NomRaisonSociale = name?.Trim(),
            Siege = new PAPIEtablissement
            {
                Siret = siret,
                Adresse = address == null ? null : string.Join(" ", new[] { address.Address1, address.Address2, address.ZipCode, address.City }.Where(s => !string.IsNullOrWhiteSpace(s))),
                CodePostal = address?.ZipCode,
                LibelleCommune = address?.City
            }
        };
    }
}
