/*
 * Tests signing in and the update check against the running API shared through the "Api"
 * collection fixture. Each test gets its own client from BuildClient, then resolves the security
 * service and the ERPAccountStore from it. A successful sign-in is expected to fill the store with
 * the user's name, rights and companies. A refused one leaves the store empty, and later calls
 * from that client get 401.
 */
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Tests.Api;

[Collection("Api")]
public class SignInTests(ApiFixture api)
{
    [Fact]
    public async Task SignIn_FillsTheAccountStoreWithRightsAndCompanies()
    {
        var client = ApiFixture.BuildClient(api.BaseUrl);
        // The store is read only after this call returns, because the test expects the call to
        // fill the store of this same client.
        var result = await client.GetRequiredService<ISecurityService<BAuthenticatedUser>>().AuthenticateAsync(ApiFixture.AdminName, ApiFixture.AdminPassword);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var store = client.GetRequiredService<ERPAccountStore>();
        // CurrentUser is null-forgiven because the success assertion above already stopped the
        // test if sign-in failed.
        Assert.Equal("Admin ALTERO", store.CurrentUser!.FullName);
        Assert.True(store.HasRequiredPermission(AccessRights.Devis_Write));
        Assert.Contains(store.CurrentUser.AvailableCompanies, c => c.Id == ApiFixture.CompanyId);
    }

    [Fact]
    public async Task WrongPassword_IsRefusedAndCallsStayUnauthorised()
    {
        var client = ApiFixture.BuildClient(api.BaseUrl);
        var result = await client.GetRequiredService<ISecurityService<BAuthenticatedUser>>().AuthenticateAsync(ApiFixture.AdminName, "wrong");

        Assert.False(result.IsSuccess);
        Assert.Equal(401, result.StatusCode);
        Assert.Null(client.GetRequiredService<ERPAccountStore>().CurrentUser);
        // Any protected call works here: a 401 shows that the failed sign-in left the client
        // without credentials.
        var search = await client.GetRequiredService<IERPService>().Vat_SearchAsync(new() { CompanyId = ApiFixture.CompanyId });
        Assert.Equal(401, search.StatusCode);
    }

    [Fact]
    public async Task UpdateCheck_ComparesTheSentVersionWithTheLatest()
    {
        var security = ApiFixture.BuildClient(api.BaseUrl).GetRequiredService<ISecurityService<BAuthenticatedUser>>();

        Assert.True((await security.CheckUpdateAsync("AlteRo.ERP.UI.Desktop", "Version 1.0.0.0"))!.IsUpToDate);
        Assert.False((await security.CheckUpdateAsync("AlteRo.ERP.UI.Desktop", "Version 0.9.0.0"))!.IsUpToDate);
    }
}
