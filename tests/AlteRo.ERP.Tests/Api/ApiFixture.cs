/*
 * Starts the API server on a loopback address, reads back the address it bound, and builds a
 * client service provider pointed at it. It then signs that client in as the admin account before
 * any test runs. Through xUnit's collection fixture, every test class marked with the "Api"
 * collection shares this one server and this one signed-in IERPService. BuildClient can also build
 * further clients, each with its own cookie container, and DisposeAsync shuts the server down
 * after the collection.
 */
using System.Net;
using System.Net.Http.Headers;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AlteRo.ERP.Api;
using AlteRo.ERP.UI.Shared.Mapping;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Services;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace AlteRo.ERP.Tests.Api;

/// <summary>
/// The server stand-in on a free loopback port, and a client joined as the desktop program joins
/// it, signed in as the seeded administrator.
/// </summary>
public sealed class ApiFixture : IAsyncLifetime
{
    public const string AdminName = "admin";
    public const string AdminPassword = "admin";
    public const int CompanyId = 1;

    private WebApplication _server = null!;
    public string BaseUrl { get; private set; } = null!;
    public IServiceProvider Services { get; private set; } = null!;
    public IERPService Service => Services.GetRequiredService<IERPService>();

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system choose a free port, so parallel runs do not clash.
        _server = ErpApiServer.Create(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        // The chosen port is only known once StartAsync has bound it, so the address is read from
        // the running server's features.
        BaseUrl = _server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
        Services = BuildClient(BaseUrl);
        // A failed sign-in fails the fixture, and with it every test in the collection.
        var signIn = await Services.GetRequiredService<ISecurityService<BAuthenticatedUser>>().AuthenticateAsync(AdminName, AdminPassword);
        Assert.True(signIn.IsSuccess, signIn.ErrorMessage);
    }

    /// <summary>The client's services, as App.ConfigureServices registers them.</summary>
    public static IServiceProvider BuildClient(string baseUrl)
    {
        var services = new ServiceCollection();
        services.AddTransient(typeof(IAppLogger<>), typeof(AppLogger<>));
        services.AddTransient(typeof(IAppLogger), typeof(AppLogger<ApiFixture>));
        services.AddSingleton<ERPAccountStore>();
        // The account store is registered under both types, so both resolve to the same singleton
        // instance.
        services.AddSingleton(sp => sp.GetRequiredService<ERPAccountStore>() as AccountStoreBase<BAuthenticatedUser>);
        // Each provider gets its own container, and the primary handler sends its cookies. A
        // session set up by one client's sign-in therefore stays with that client.
        var cookieContainer = new CookieContainer();
        services.AddSingleton(cookieContainer);
        services.AddTransient<AuthenticatingHandler<BAuthenticatedUser>>();
        services.AddHttpClient("AcceciaAPI", client =>
            {
                client.BaseAddress = new Uri(baseUrl);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            })
            .AddHttpMessageHandler<AuthenticatingHandler<BAuthenticatedUser>>()
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { CookieContainer = cookieContainer, UseCookies = true });
        services.AddAutoMapper(cfg => cfg.AddProfile(typeof(ERPMappingProfile)));
        services.AddTransient<ISecurityService<BAuthenticatedUser>, ERPSecurityService>();
        // As a singleton, Service returns the same signed-in instance on every access.
        services.AddSingleton<IERPService, ERPService>();
        return services.BuildServiceProvider();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();
}

/// <summary>
/// Test classes join this shared fixture by naming the "Api" collection.
/// </summary>
[CollectionDefinition("Api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
