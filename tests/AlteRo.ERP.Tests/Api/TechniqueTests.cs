/*
 * Round-trip tests for deals, deal observations, contracts, interventions and nearby-deal search,
 * run through the shared fixture's service. The private helpers create a customer entity, a deal,
 * and an active intervention assigned to the admin user, and each returns the id from the edit
 * result's Data. A deal can be tied to a site address and a customer actor. Tests build their own
 * data, with dates in 2031, and filter results down to the ids they created. Because of that,
 * deals left by other tests in the collection do not change the assertions.
 */
using System.Text;
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Tests.Api;

[Collection("Api")]
public class TechniqueTests(ApiFixture api)
{
    /// <summary>
    /// The signed-in admin's user id. Tests use it both as assignee and as responsible user, and
    /// expect saved observations to carry it as UserId.
    /// </summary>
    private const int AdminId = 1;

    /// <summary>
    /// Uses the given name as both EbpId and Name. It does not check IsSuccess, so a failed save
    /// surfaces as a null Data.
    /// </summary>
    private async Task<int> NewEntityAsync(string name)
        => (await api.Service.Entity_EditAsync(new BEntityToEdit { CompanyId = ApiFixture.CompanyId, EbpId = name, Name = name, EbpTypeId = EntityType.Customer })).Data!.Value;

    private async Task<int> NewDealAsync(string caption, int? siteId = null, int? customerId = null)
    {
        // AddressId_Chantier ties the deal to a site address, whose coordinates are what the
        // nearby search measures from.
        var deal = new BDealToEdit { CompanyId = ApiFixture.CompanyId, Caption = caption, DealDate = new DateTime(2031, 1, 15), AddressId_Chantier = siteId };
        // The customer is added as a "Customer" actor, and the nearby test later reads it back as
        // MainCustomerName.
        if (customerId != null) deal.Actors.Add(new DealActorToList { EntityId = customerId, ActorType = "Customer" });
        var result = await api.Service.Deal_EditAsync(deal);
        Assert.True(result.IsSuccess, result.ErrorMessage);
        return result.Data!.Value;
    }

    private async Task<int> NewInterventionAsync(int dealId)
    {
        // The same admin is both selected user and responsible user. The A_Faire text is checked
        // after planning to show the planning edit did not overwrite it.
        var result = await api.Service.Intervention_EditAsync(new BInterventionToEdit
        {
            IsActive = true, Deal = new DealToList { Id = dealId }, SelectedUserIds = [AdminId], ResponsableUserId = AdminId, A_Faire = "Ramonage"
        });
        Assert.True(result.IsSuccess, result.ErrorMessage);
        return result.Data!.Value;
    }

    [Fact]
    public async Task Deal_WithAnObservation_RoundTripsAndIsDeleted()
    {
        int dealId = await NewDealAsync("Chaufferie collège");
        var deal = (await api.Service.Deal_GetForEditAsync(dealId)).Data!;
        Assert.Equal("Chaufferie collège", deal.Caption);
        // Restricting the search with DealIdsToSearch makes exactly one row the expected result,
        // whatever other deals exist.
        Assert.Equal(dealId, Assert.Single((await api.Service.Deal_SearchAsync(new DealSearchRequest { CompanyId = ApiFixture.CompanyId, DealIdsToSearch = [dealId] })).Data!.Items).Id);

        var saved = await api.Service.DealObservation_EditAsync(new BDealObservationToEdit { DealId = dealId, Observation = "Visite technique faite" });
        Assert.True(saved.IsSuccess, saved.ErrorMessage);
        var observation = (await api.Service.DealObservation_GetForEditAsync(saved.Data!.Value)).Data!;
        // The request sets only DealId and the text. The author id and full name are expected to
        // be filled from the signed-in user.
        Assert.Equal(("Visite technique faite", AdminId, "Admin AlteRo"), (observation.Observation, observation.UserId, observation.UserFullName));
        Assert.Equal(saved.Data, Assert.Single((await api.Service.DealObservations_GetByDealIdAsync(dealId)).Data!).Id);

        // Deleting the observation returns true, and the deal then has no observations left before
        // the deal itself is deleted.
        Assert.True((await api.Service.DealObservation_DeleteAsync(saved.Data.Value)).Data);
        Assert.Empty((await api.Service.DealObservations_GetByDealIdAsync(dealId)).Data!);
        Assert.Equal(DeleteResult.Success, (await api.Service.Deal_DeleteAsync(dealId)).Data);
    }

    [Fact]
    public async Task NearbyDeals_AreThoseWithinTheRadius_ClosestFirst()
    {
        int customerId = await NewEntityAsync("Radar Alsace");
        // Each site is an address of the same customer with its own latitude and longitude, and it
        // returns the new address id.
        async Task<int> SiteAsync(double lat, double lon)
            => (await api.Service.Address_EditAsync(new BAddressToEdit { EntityId = customerId, CompanyId = ApiFixture.CompanyId, City = "Site", Latitude = lat, Longitude = lon })).Data!.Value;
        int strasbourg = await NewDealAsync("Strasbourg", await SiteAsync(48.5734, 7.7521), customerId);
        int colmar = await NewDealAsync("Colmar", await SiteAsync(48.0794, 7.3585), customerId);
        int obernai = await NewDealAsync("Obernai", await SiteAsync(48.4622, 7.4817), customerId);
        int lyon = await NewDealAsync("Lyon", await SiteAsync(45.7640, 4.8357), customerId);

        // The radius is 100 km. From Strasbourg, Obernai is about 23 km away, Colmar about 62 km,
        // and Lyon about 390 km, which is outside the radius.
        var result = await api.Service.Deal_GetNearbyAsync(strasbourg, 100);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        // The result is cut down to this test's deals, since deals from earlier runs may also lie
        // within range.
        var mine = result.Data!.Where(d => new[] { strasbourg, colmar, obernai, lyon }.Contains(d.Id)).ToList();
        // Only Obernai then Colmar remain: the results are sorted by distance, Lyon is out of
        // range, and the reference deal is not part of its own result.
        Assert.Equal([obernai, colmar], mine.Select(d => d.Id));
        Assert.InRange(mine[0].DistanceKm, 21, 25);
        Assert.InRange(mine[1].DistanceKm, 58, 65);
        Assert.All(mine, d => Assert.Equal("Radar Alsace", d.MainCustomerName));
        // The latitude comes back as a decimal even though the address was saved with a double.
        Assert.Equal(48.0794m, mine[1].Latitude);
    }

    [Fact]
    public async Task Contract_WithLines_RoundTripsPrintsAPdfAndIsDeleted()
    {
        int customerId = await NewEntityAsync("Copropriété Les Tilleuls");
        int dealId = await NewDealAsync("Maintenance chaudières");
        // The line totals are 2 × 400 + 1 × 500 = 1 300 HT, which is the total the PDF is expected
        // to print.
        var contract = new BContractToEdit
        {
            CompanyId = ApiFixture.CompanyId, EntityId = customerId, DealId = dealId, Caption = "Entretien annuel",
            StartDate = new DateTime(2031, 1, 1), EndDate = new DateTime(2031, 12, 31), BillingPeriodicity = "Annuel",
            Lines = [new() { Description = "Visite d'entretien", Quantity = 2, UnitPriceHt = 400 }, new() { Description = "Ramonage", Quantity = 1, UnitPriceHt = 500 }]
        };

        var saved = await api.Service.Contract_EditAsync(contract);

        Assert.True(saved.IsSuccess, saved.ErrorMessage);
        var loaded = (await api.Service.Contract_GetForEditAsync(saved.Data!.Value)).Data!;
        Assert.Equal(["Visite d'entretien", "Ramonage"], loaded.Lines.Select(l => l.Description));
        // Every saved line gets its own positive id and points back to the contract that was just
        // saved.
        Assert.All(loaded.Lines, l => Assert.True(l.Id > 0 && l.ContractId == saved.Data));
        var row = Assert.Single((await api.Service.Contract_SearchAsync(new ContractSearchRequest { CompanyId = ApiFixture.CompanyId, ContractIdsToSearch = [saved.Data.Value] })).Data!.Items);
        Assert.Equal(("Copropriété Les Tilleuls", "Maintenance chaudières"), (row.EntityName, row.DealCaption));

        // The preview is built from the loaded contract object, not from its id.
        var preview = await api.Service.Contract_PrintPreviewAsync(loaded);

        Assert.True(preview.IsSuccess, preview.ErrorMessage);
        // Latin1 maps each byte to one character, so any PDF bytes decode, and the literal text
        // checks below can match.
        string pdf = Encoding.Latin1.GetString(preview.Data!.ReportData!);
        Assert.StartsWith("%PDF", pdf);
        Assert.Contains("Client : Copropriété Les Tilleuls", pdf);
        Assert.Contains("Total HT : 1 300,00 EUR", pdf);
        Assert.Equal(DeleteResult.Success, (await api.Service.Contract_DeleteAsync(saved.Data.Value)).Data);
    }

    [Fact]
    public async Task Intervention_PlannedThroughThePlanningView_ShowsAsPlanned()
    {
        int dealId = await NewDealAsync("Dépannage pompe à chaleur");
        int id = await NewInterventionAsync(dealId);
        // With IsPlaned false, the search lists active interventions that have no planned dates,
        // and the new one should be among them.
        var unplanned = new InterventionToPlanSearchRequest { CompanyId = ApiFixture.CompanyId, IsActive = true, IsPlaned = false };
        Assert.Contains((await api.Service.InterventionsToPlan_Search(unplanned)).Data!.Items, i => i.Id == id);

        var plan = (await api.Service.InterventionToPlan_GetForEditAsync(id)).Data!;
        // SelectedUsers_Display shows the full names of the assigned users, here only the admin.
        Assert.Equal("Admin AlteRo", plan.SelectedUsers_Display);
        (plan.Date_Planifiee_Debut, plan.Date_Planifiee_Fin) = (new DateOnly(2031, 3, 10), new DateOnly(2031, 3, 11));
        // Saving the dates through the planning view moves the intervention from the unplanned
        // list into the planned list.
        var edit = await api.Service.InterventionToPlan_EditAsync(plan);
        Assert.True(edit.IsSuccess, edit.ErrorMessage);

        // Builds a search covering a whole month. Planned(3) covers 2031-03-01 to 2031-03-31,
        // which includes 10 to 11 March. Planned(4) covers 2031-04-01 to 2031-04-30, which does
        // not.
        InterventionToPlanSearchRequest Planned(int month) => new()
        {
            CompanyId = ApiFixture.CompanyId, IsActive = true, IsPlaned = true,
            StartDate = new DateTime(2031, month, 1), EndDate = new DateTime(2031, month, 1).AddMonths(1).AddDays(-1)
        };
        var planned = Assert.Single((await api.Service.InterventionsToPlan_Search(Planned(3))).Data!.Items, i => i.Id == id);
        Assert.Equal(("Dépannage pompe à chaleur", AdminId), (planned.Deal.Caption, planned.ResponsableUser.Id));
        Assert.DoesNotContain((await api.Service.InterventionsToPlan_Search(Planned(4))).Data!.Items, i => i.Id == id);
        Assert.DoesNotContain((await api.Service.InterventionsToPlan_Search(unplanned)).Data!.Items, i => i.Id == id);
        // The general intervention search by deal shows the same planned start date that the
        // planning view saved.
        var listed = Assert.Single((await api.Service.Interventions_Search(new InterventionSearchRequest { CompanyId = ApiFixture.CompanyId, DealId = dealId })).Data!.Items);
        Assert.Equal(new DateOnly(2031, 3, 10), listed.Date_Planifiee_Debut);
        Assert.Equal("Ramonage", (await api.Service.Intervention_GetForEditAsync(id)).Data!.A_Faire);
    }
}
