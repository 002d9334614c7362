/*
 * Tests the administration endpoints of IERPService: companies with their EBP settings, bank
 * accounts, report templates, numbering, VAT rates, users, groups, rights, passwords and the LDAP
 * search. All of it goes through the admin client of ApiFixture. Helpers create throw-away
 * companies, users and groups under Guid-suffixed names, so tests sharing one database do not
 * collide, and several tests work on a fresh company rather than the seeded one. NewClient builds
 * a separate client with its own cookie container. A test can thus sign in as another account
 * without disturbing the admin session the other tests rely on.
 */
using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Tests.Api;

[Collection("Api")]
public class SettingsTests(ApiFixture api)
{
    private const int C = ApiFixture.CompanyId;
    private IERPService Service => api.Service;

    private static string Unique(string prefix) => $"{prefix} {Guid.NewGuid():N}";

    /// <summary>
    /// Saves a company and returns its new id; the name defaults to a unique one.
    /// </summary>
    private async Task<int> NewCompany(string? name = null, string? siret = null)
        => (await Service.Company_EditAsync(new BAppCompanyToEdit { CompanyName = name ?? Unique("Société"), Siret = siret })).Data!.Value;

    /// <summary>
    /// The memberships given are copied into a new list for UserMemberships.
    /// </summary>
    private async Task<int> NewUser(string login, string lastName = "Test", params BAppUserMembershipToEdit[] memberships)
        => (await Service.User_Edit(new BAppUserToEdit { UserName = login, FirstName = "Camille", LastName = lastName, IsActive = true, UserMemberships = [.. memberships] })).Data!.Value;

    /// <summary>
    /// The rights flags are cast to long and then to long? before calling RightCategoriesFromLong,
    /// which turns them into the group's right categories.
    /// </summary>
    private async Task<int> NewGroup(AccessRights rights, params BAppUserGroupMembershipToEdit[] memberships)
        => (await Service.UserGroup_Edit(new BAppUserGroupToEdit
        {
            Name = Unique("Groupe"), IsActive = true, RightCategories = ((long?)(long)rights).RightCategoriesFromLong(), UserGroupMemberships = [.. memberships]
        })).Data!.Value;

    /// <summary>
    /// A ticked membership that names the group by its Id alone.
    /// </summary>
    private static BAppUserMembershipToEdit Member(int companyId, int groupId) => new() { CompanyId = companyId, IsInGroup = true, UserGroup = new() { Id = groupId } };

    /// <summary>
    /// The new client is not signed in; the caller signs it in as whichever account it needs.
    /// </summary>
    private IServiceProvider NewClient() => ApiFixture.BuildClient(api.BaseUrl);

    [Fact]
    public async Task Company_RoundTripsWithItsEbpSettingsAndIsDeleted()
    {
        string name = Unique("Société");
        int id = await NewCompany(name, "552 100 554 00013");

        var company = (await Service.Company_GetForEditAsync(id)).Data!;
        // The SIRET is saved with its spaces removed: "552 100 554 00013" is stored as
        // "55210055400013".
        Assert.Equal((name, "55210055400013"), (company.CompanyName, company.Siret));
        Assert.Equal(id, Assert.Single((await Service.Companies_SearchAsync(new() { SearchTerm = name })).Data!.Items).Id);
        company.IsActive = false;
        Assert.Equal(id, (await Service.Company_EditAsync(company)).Data);
        // Once deactivated, the company no longer appears in a search for active companies.
        Assert.Empty((await Service.Companies_SearchAsync(new() { SearchTerm = name, IsActive = true })).Data!.Items);

        // No settings yet is a success without a value; a second save replaces the company's one row.
        var none = await Service.Company_GetEbpConfigAsync(id);
        Assert.True(none.IsSuccess);
        Assert.Null(none.Data);
        int configId = (await Service.Company_SaveEbpConfigAsync(new BAppCompanyEbpConfig { CompanyId = id, GescomConnectionString = "gescom" })).Data!.Value;
        Assert.Equal(configId, (await Service.Company_SaveEbpConfigAsync(new BAppCompanyEbpConfig { CompanyId = id, ComptaConnectionString = "compta" })).Data);
        var config = (await Service.Company_GetEbpConfigAsync(id)).Data!;
        // The second save left GescomConnectionString unset, so the "gescom" value from the first
        // save is gone.
        Assert.Equal((configId, null, "compta"), (config.Id, config.GescomConnectionString, config.ComptaConnectionString));
        Assert.Equal(DeleteResult.Success, (await Service.Company_DeleteAsync(id)).Data);
    }

    [Fact]
    public async Task BankAccount_IsListedForItsCompanyAndDeleted()
    {
        int companyId = await NewCompany();
        int id = (await Service.Rib_EditAsync(new BAppCompanyRIBToEdit { AppCompanyId = companyId, Name = "Principal", IBAN = "FR76 3000 6000 0112 3456 7890 189" })).Data!.Value;

        // The new company lists exactly this one account.
        Assert.Equal([id], (await Service.Rib_SearchAsync(companyId)).Data!.Select(r => r.Id!.Value));
        Assert.Equal(DeleteResult.Success, (await Service.Rib_DeleteAsync(id)).Data);
        Assert.Empty((await Service.Rib_SearchAsync(companyId)).Data!);
    }

    [Fact]
    public async Task ReportTemplates_AreStoredPerCompanyAndDocumentType()
    {
        int companyId = await NewCompany();
        short facture = (short)DocumentType.Facture;
        byte[] layout = "<XtraReportsLayoutSerializer v2/>"u8.ToArray();
        Assert.True((await Service.CompanyReport_EditAsync(new BAppCompanyReportToEdit { AppCompanyId = companyId, ReportType = facture, Report_Data = [1], EmailSubject = "Facture" })).Data);
        // A second save for the same company and report type overwrites the first, so only one row
        // is listed, with the second subject and layout.
        Assert.True((await Service.CompanyReport_EditAsync(new BAppCompanyReportToEdit { AppCompanyId = companyId, ReportType = facture, Report_Data = layout, EmailSubject = "Facture [NUM_DOC]" })).Data);

        var listed = Assert.Single((await Service.CompanyReports_SearchAsync(new() { CompanyId = companyId })).Data!);
        Assert.Equal(("Facture [NUM_DOC]", false), (listed.EmailSubject, listed.HasReport));
        Assert.Equal(layout, (await Service.CompanyReport_GetForEditAsync(companyId, facture)).Data!.Report_Data);

        Assert.Equal(DeleteResult.Success, (await Service.CompanyReport_DeleteAsync(companyId, facture)).Data);
        // After the delete, a read gives 404 and a second delete reports NotFound.
        Assert.Equal(404, (await Service.CompanyReport_GetForEditAsync(companyId, facture)).StatusCode);
        Assert.Equal(DeleteResult.NotFound, (await Service.CompanyReport_DeleteAsync(companyId, facture)).Data);
    }

    [Fact]
    public async Task Numbering_NewCompanyGetsOnePerDocumentTypeAndEditsAreSaved()
    {
        int companyId = await NewCompany();
        var numberings = (await Service.Numbering_Search(new() { CompanyId = companyId })).Data!;
        // A new company gets one numbering per document type, so the count equals the number of
        // document types.
        Assert.Equal(DocumentType_GetAll().Count, numberings.TotalItemsCount);
        var numbering = (await Service.Numbering_GetForEdit(numberings.Items.Single(n => n.DocumentType == (short)DocumentType.Facture).Id!.Value)).Data!;
        Assert.Equal("FA[A4]-[N5]", numbering.NumberFormat);

        (numbering.NumberFormat, numbering.CounterInitialisationMode, numbering.FiscalYearStartMonth) = ("F[A2][M2]-[N4]", (short)CounterInitialisationMode.FiscalYearStartedInN, 9);
        // Saving returns the same numbering id, and the new format and fiscal-year start month are
        // read back unchanged.
        Assert.Equal(numbering.Id, (await Service.Numbering_Edit(numbering)).Data);
        var saved = (await Service.Numbering_GetForEdit(numbering.Id!.Value)).Data!;
        Assert.Equal(("F[A2][M2]-[N4]", 9), (saved.NumberFormat, saved.FiscalYearStartMonth));
    }

    [Fact]
    public async Task Vat_RoundTripsAndDeleteIsRefusedWhileAQuoteLineUsesIt()
    {
        int companyId = await NewCompany();
        int used = (await Service.Vat_EditAsync(new BVatToEdit { CompanyId = companyId, Description = "TVA 8,5 %", Rate = 0.085m, CodeComptable = "445713" })).Data!.Value;
        int unused = (await Service.Vat_EditAsync(new BVatToEdit { CompanyId = companyId, Description = "TVA 2,1 %", Rate = 0.021m })).Data!.Value;
        // The search term "8,5" finds the first rate through its description.
        var row = Assert.Single((await Service.Vat_SearchAsync(new() { CompanyId = companyId, SearchTerm = "8,5" })).Data!.Items);
        Assert.Equal((used, 0.085m, "445713"), (row.Id, row.Rate, row.CodeComptable));

        // A quote line refers to the first rate, so that rate's delete reports InUse while the
        // unused rate deletes. A read of the deleted rate then gives 404.
        var devis = await Service.Devis_EditAsync(new BDevisToEdit { CompanyId = companyId, Lignes = [new BDevisLigneToEdit { Descom = "Pose", VatRateId = used, TauxTva = 0.085m }] });
        Assert.True(devis.IsSuccess, devis.ErrorMessage);
        Assert.Equal(DeleteResult.InUse, (await Service.Vat_DeleteAsync(used)).Data);
        Assert.Equal(DeleteResult.Success, (await Service.Vat_DeleteAsync(unused)).Data);
        Assert.Equal(404, (await Service.Vat_GetForEditAsync(unused)).StatusCode);
    }

    [Fact]
    public async Task User_MembershipsGiveTheOrOfTheGroupRightsPerCompany()
    {
        int otherCompany = await NewCompany();
        int quotes = await NewGroup(AccessRights.Devis_Read | AccessRights.Devis_Write);
        int articles = await NewGroup(AccessRights.Articles_Read);
        string login = Unique("user");
        int id = await NewUser(login, "Test", Member(C, quotes), Member(C, articles), Member(otherCompany, articles));

        var user = (await Service.User_GetForEdit(id)).Data!;
        Assert.Equal(login, user.UserName);
        // The edit form returns one entry for every company × group pair, ticked or not, so the
        // count is companies × groups. The PageSize 0 searches are used here only for their
        // TotalItemsCount.
        Assert.Equal((await Service.Companies_SearchAsync(new() { PageSize = 0 })).Data!.TotalItemsCount * (await Service.UserGroups_Search(new() { PageSize = 0 })).Data!.TotalItemsCount, user.UserMemberships!.Count);
        // Tuples sort by company, then by group id. The quotes group is created before the
        // articles group, and the other company after the seeded company 1, so the expected order
        // is as written.
        Assert.Equal([(C, quotes), (C, articles), (otherCompany, articles)], user.UserMemberships.Where(m => m.IsInGroup).Select(m => (m.CompanyId, m.UserGroup.Id)).Order());
        // Rights in a company are the OR of the rights of the groups joined there: both groups in
        // C, only the articles group in the other company.
        Assert.Equal((long)(AccessRights.Devis_Read | AccessRights.Devis_Write | AccessRights.Articles_Read), await Service.Security_GetUserRightsAsync(id, C));
        Assert.Equal((long)AccessRights.Articles_Read, await Service.Security_GetUserRightsAsync(id, otherCompany));
        Assert.Contains((await Service.Users_Search(new() { CompanyId = otherCompany })).Data!.Items, u => u.Id == id);

        // Unticking the quotes group in C leaves only Articles_Read there.
        user.UserMemberships.Single(m => m.CompanyId == C && m.UserGroup.Id == quotes).IsInGroup = false;
        Assert.Equal(id, (await Service.User_Edit(user)).Data);
        Assert.Equal((long)AccessRights.Articles_Read, await Service.Security_GetUserRightsAsync(id, C));
    }

    [Fact]
    public async Task Password_ResetFlagsItExpiredAndTheChangeLetsTheUserSignIn()
    {
        string login = Unique("pwd");
        // Member(C, 1) places the user in group 1 of the seeded company.
        int id = await NewUser(login, "Test", Member(C, 1));
        var security = NewClient().GetRequiredService<ISecurityService<BAuthenticatedUser>>();
        // The new user has no password set, so signing in with an empty one gives 401.
        Assert.Equal(401, (await security.AuthenticateAsync(login, "")).StatusCode);

        Assert.True(await Service.ResetPasswordForUser(id, "Provisoire1", default));
        Assert.True((await Service.User_GetForEdit(id)).Data!.MustChangePassword);
        var client = NewClient();
        // A reset password still signs in, but with the ExpiredPassword status rather than a 401.
        Assert.Equal(AuthenticationStatus.ExpiredPassword, (await client.GetRequiredService<ISecurityService<BAuthenticatedUser>>().AuthenticateAsync(login, "Provisoire1")).Data!.Status);
        var asUser = client.GetRequiredService<IERPService>();
        // While the password is expired, other calls are refused with 403.
        Assert.Equal(403, (await asUser.Vat_SearchAsync(new() { CompanyId = C })).StatusCode);

        // A wrong current password is refused; the right one changes the password, and afterwards
        // calls succeed and the flag is cleared.
        Assert.False(await asUser.CurrentUser_UpdatePasswordAsync("Mauvais1", "Nouveau123"));
        Assert.True(await asUser.CurrentUser_UpdatePasswordAsync("Provisoire1", "Nouveau123"));
        Assert.True((await asUser.Vat_SearchAsync(new() { CompanyId = C })).IsSuccess);
        Assert.False((await Service.User_GetForEdit(id)).Data!.MustChangePassword);
        // The first client, whose earlier sign-in failed, can now sign in with the new password.
        Assert.Equal(AuthenticationStatus.Success, (await security.AuthenticateAsync(login, "Nouveau123")).Data!.Status);
    }

    [Fact]
    public async Task UserGroup_ListsItsMembersAndDeleteIsRefusedWhileItHasSome()
    {
        int userId = await NewUser(Unique("member"));
        int groupId = await NewGroup(AccessRights.Entities_Read, new BAppUserGroupMembershipToEdit { User = new AppUserToList { Id = userId }, CompanyId = C, IsInGroup = true });
        var group = (await Service.UserGroup_GetForEdit(groupId)).Data!;
        // Only Entities_Read comes back ticked among all the group's rights.
        Assert.Equal([AccessRights.Entities_Read], group.RightCategories.SelectMany(c => c.Rights).Where(r => r.IsChecked).Select(r => r.RightValue));
        Assert.Equal([userId], group.UserGroupMemberships!.Where(m => m.IsInGroup).Select(m => m.User.Id));
        Assert.Contains((await Service.UserGroups_Search(new() { SearchTerm = group.Name })).Data!.Items, g => g.Id == groupId);

        // A group that still has members cannot be deleted. Unticking every membership and saving
        // allows the delete, after which a read gives 404.
        Assert.Equal(DeleteResult.InUse, (await Service.UserGroup_Delete(groupId)).Data);
        group.UserGroupMemberships!.ForEach(m => m.IsInGroup = false);
        Assert.Equal(groupId, (await Service.UserGroup_Edit(group)).Data);
        Assert.Equal(DeleteResult.Success, (await Service.UserGroup_Delete(groupId)).Data);
        Assert.Equal(404, (await Service.UserGroup_GetForEdit(groupId)).StatusCode);
    }

    [Fact]
    public async Task Ldap_SearchesTheAccountsByLoginOrName()
    {
        string lastName = Unique("Annuaire");
        // Spaces become dots, giving a one-word login such as "ldap.<32 hex digits>".
        string login = Unique("ldap").Replace(' ', '.');
        await NewUser(login, lastName);

        // Searching by the last name finds the account's login, and searching by the login finds
        // its name.
        Assert.Equal(login, Assert.Single(await Service.User_LdapSearchAsync(new() { SearchTerm = lastName }, default)).Login);
        Assert.Equal(lastName, Assert.Single(await Service.User_LdapSearchAsync(new() { SearchTerm = login }, default)).Name);
    }
}
