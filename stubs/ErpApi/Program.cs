// Stand-in for the ERP API server (not part of this repository): an in-memory ASP.NET Core minimal
// API serving every route the desktop client calls, seeded from seed.json, listening on loopback.
using System.Text.Json;
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Api;

public static class ErpApiServer
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>Builds the server; the store is seeded from seed.json beside the program.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (builder.Configuration["urls"] == null)
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNameCaseInsensitive = true);
        var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"), builder.Configuration);
        builder.Services.AddSingleton(store);

        var app = builder.Build();
        app.Use(Security.RequireSession);
        Security.Map(app);
        FileEndpoints.Map(app);
        PapiEndpoints.Map(app);
        SettingsEndpoints.Map(app);
        TiersEndpoints.Map(app);
        TechniqueEndpoints.Map(app);
        DocumentEndpoints.Map(app);
        return app;
    }

    /// <summary>Filters by term (over the given texts), sorts by the request's member and pages.</summary>
    public static TResponse Page<TResponse, T>(BaseSearchRequest request, IEnumerable<T> items, Func<T, string?[]>? texts = null)
        where TResponse : BaseSearchResponse<T>, new()
    {
        if (!string.IsNullOrWhiteSpace(request.SearchTerm) && texts != null)
            items = items.Where(i => texts(i).Any(t => t?.Contains(request.SearchTerm, StringComparison.OrdinalIgnoreCase) == true));
        var prop = request.SortMember == null ? null : typeof(T).GetProperty(request.SortMember, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (prop != null)
            items = request.IsAscending ? items.OrderBy(i => prop.GetValue(i)) : items.OrderByDescending(i => prop.GetValue(i));
        var list = items.ToList();
        int size = request.PageSize > 0 ? request.PageSize : list.Count;
        int page = Math.Max(1, request.PageNumber);
        return new TResponse { TotalItemsCount = list.Count, Items = list.Skip((page - 1) * size).Take(size).ToList() };
    }

    public static IResult BadRequest(string message) => Results.Json(message, statusCode: 400);
    public static IResult NotFound(string message) => Results.Json(message, statusCode: 404);
}
