// Stand-in for the ERP API server: sign-in, session cookie, rights and the update check.
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Api;

public static class Security
{
    public const string Cookie = "erp_session";
    private const int MaxFailedAttempts = 5;
    private static readonly string[] PublicRoutes = ["/security/getrsakey", "/security/authenticate", "/security/authenticatebysid", "/security/checkupdate", "/papi/"];
    private static readonly string[] ExpiredPasswordRoutes = ["/usercontroller/currentuserupdatepassword"];

    public record AuthenticateRequest(string? UserName, string? Password, string? RsaXmlPublicKey);
    public record SidRequest(string? SecurityIdentifier);
    public record SignedInUser(int Id, string? UserName, string? FirstName, string? LastName, long AccessRights, List<AppCompanyToList> AvailableCompanies);
    public record AuthenticationResponse(AuthenticationStatus Status, SignedInUser? User, string? Message);

    /// <summary>401 without a session; 403 for a session signed in with an expired password outside the password change.</summary>
    public static async Task RequireSession(HttpContext ctx, RequestDelegate next)
    {
        string path = ctx.Request.Path.Value?.ToLowerInvariant() ?? "/";
        if (PublicRoutes.Any(path.StartsWith)) { await next(ctx); return; }
        var store = ctx.RequestServices.GetRequiredService<Store>();
        if (!ctx.Request.Cookies.TryGetValue(Cookie, out var token) || !store.Sessions.TryGetValue(token, out var session))
        {
            ctx.Response.StatusCode = 401;
            await ctx.Response.WriteAsJsonAsync("Session expirée !");
            return;
        }
        if (session.MustChangePassword && !ExpiredPasswordRoutes.Contains(path))
        {
            ctx.Response.StatusCode = 403;
            await ctx.Response.WriteAsJsonAsync("Mot de passe expiré : changez-le avant de continuer.");
            return;
        }
        ctx.Items["session"] = session;
        await next(ctx);
    }

    public static Session CurrentSession(HttpContext ctx) => (Session)ctx.Items["session"]!;

    /// <summary>The OR of the rights of the active groups the user belongs to, for one company or for all.</summary>
    public static long Rights(Store store, int userId, int? companyId = null)
        => store.Memberships.Where(m => m.UserId == userId && (companyId == null || m.CompanyId == companyId))
            .Select(m => store.Of<AppUserGroupToEdit>().Get(m.GroupId))
            .Where(g => g is { IsActive: true })
            .Aggregate(0L, (rights, g) => rights | (g!.AccessRights ?? 0));

    public static void Map(WebApplication app)
    {
        app.MapGet("/security/getrsakey", (Store store) => Results.Json(store.Rsa.ToXmlString(false)));

        app.MapPost("/security/authenticate", (AuthenticateRequest request, Store store, HttpContext ctx) =>
        {
            var user = store.Of<AppUserToEdit>().All().FirstOrDefault(u => string.Equals(u.UserName, request.UserName, StringComparison.OrdinalIgnoreCase));
            string? password = request.Password == null ? null : RSAHelper.Decrypt<string>(store.Rsa, request.Password);
            if (user == null || !user.IsActive)
                return Results.Json("Identifiant ou mot de passe incorrect.", statusCode: 401);
            if (user.LockedOutTS != null)
                return Results.Json("Compte verrouillé.", statusCode: 401);
            if (password == null || store.PasswordHashes.GetValueOrDefault(user.Id!.Value) != Store.HashPassword(password))
            {
                user.LoginFailedAttempts++;
                if (user.LoginFailedAttempts >= MaxFailedAttempts) user.LockedOutTS = DateTime.Now;
                store.Of<AppUserToEdit>().Save(user);
                return Results.Json("Identifiant ou mot de passe incorrect.", statusCode: 401);
            }
            user.LoginFailedAttempts = 0;
            store.Of<AppUserToEdit>().Save(user);
            return SignIn(store, ctx, user);
        });

        app.MapPost("/security/authenticatebysid", (SidRequest request, Store store, HttpContext ctx) =>
        {
            var user = store.Of<AppUserToEdit>().All().FirstOrDefault(u => u.IsActive && u.LockedOutTS == null
                && !string.IsNullOrEmpty(u.SecurityIdentifier) && u.SecurityIdentifier == request.SecurityIdentifier);
            return user == null ? Results.Json("Aucun compte pour cet utilisateur Windows.", statusCode: 401) : SignIn(store, ctx, user);
        });

        app.MapGet("/security/checkupdate", (string? appName, string? version, Store store) =>
        {
            Version.TryParse(version?.Replace("Version", "", StringComparison.OrdinalIgnoreCase).Trim(), out var current);
            bool upToDate = current != null && current >= Version.Parse(store.LatestVersion);
            return new CheckForUpdateResponse
            {
                IsUpToDate = upToDate,
                NewAppDownloadUri = upToDate ? null : store.SetupUri,
                NewAppFileHash = upToDate ? null : store.SetupHash
            };
        });
    }

    private static IResult SignIn(Store store, HttpContext ctx, AppUserToEdit user)
    {
        var session = new Session { UserId = user.Id!.Value, MustChangePassword = user.MustChangePassword };
        string token = Guid.NewGuid().ToString("N");
        store.Sessions[token] = session;
        ctx.Response.Cookies.Append(Cookie, token, new CookieOptions { HttpOnly = true, Path = "/" });
        var companyIds = store.Memberships.Where(m => m.UserId == session.UserId).Select(m => m.CompanyId).ToHashSet();
        var companies = store.Of<AppCompanyToEdit>().All().Where(c => c.IsActive && companyIds.Contains(c.Id!.Value))
            .Select(c => new AppCompanyToList { Id = c.Id!.Value, CompanyName = c.CompanyName, IsActive = c.IsActive }).ToList();
        var signedIn = new SignedInUser(session.UserId, user.UserName, user.FirstName, user.LastName, Rights(store, session.UserId), companies);
        return Results.Ok(new AuthenticationResponse(session.MustChangePassword ? AuthenticationStatus.ExpiredPassword : AuthenticationStatus.Success, signedIn, null));
    }
}
