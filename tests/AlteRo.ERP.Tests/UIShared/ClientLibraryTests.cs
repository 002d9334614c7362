/*
 * Checks the client library: the AutoMapper profile between transfer objects and bindable edit
 * models, and the discount and total arithmetic of quote and invoice lines. It also covers mapping
 * of API results, plus the account store's company switching and permission checks. Mapping tests
 * each build a fresh container through BuildMapper. The company test uses the shared default
 * messenger, so it must unregister its recipient afterwards.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Mapping;
using AlteRo.ERP.UI.Shared.Messages;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using AutoMapper;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Tests.UIShared;

public class ClientLibraryTests
{
    /// <summary>
    /// Builds a new service provider on each call, so every test gets a mapper configured with
    /// ERPMappingProfile alone.
    /// </summary>
    private static IMapper BuildMapper()
    {
        var services = new ServiceCollection();
        services.AddAutoMapper(cfg => cfg.AddProfile(typeof(ERPMappingProfile)));
        return services.BuildServiceProvider().GetRequiredService<IMapper>();
    }

    [Fact]
    public void MappingProfile_IsValidAsTheProgramChecksItAtStart()
    {
        // AutoMapper throws here if any destination member in the profile's maps is left unmapped.
        BuildMapper().ConfigurationProvider.AssertConfigurationIsValid();
    }

    [Fact]
    public void MappingProfile_TurnsGroupRightsIntoCategoriesAndBack()
    {
        var mapper = BuildMapper();
        // Devis_Read and Entities_Edit must both survive the trip to the category form and back as
        // the same long.
        long rights = (long)(AccessRights.Devis_Read | AccessRights.Entities_Edit);

        var group = mapper.Map<BAppUserGroupToEdit>(new AppUserGroupToEdit { Name = "Commerciaux", AccessRights = rights });

        Assert.Equal(rights, mapper.Map<AppUserGroupToEdit>(group).AccessRights);
    }

    [Fact]
    public void MappingProfile_LoadedQuoteAndInvoiceLinesKeepTheirDiscount()
    {
        var mapper = BuildMapper();

        // Price 100 times quantity 2 is 200; minus the loaded discount of 20 that gives HT 180,
        // and 20% VAT gives TTC 216. The loaded discount amount must survive the mapping
        // unchanged.
        var devisLigne = mapper.Map<BDevisLigneToEdit>(new DevisLigneToEdit { PrixUnitaireHT = 100, Quantite = 2, RemiseMontant = 20, TauxTva = 0.2m });
        var factureLigne = mapper.Map<BFactureLigneToEdit>(new FactureLigneToEdit { PrixUnitaireHT = 100, Quantite = 2, RemiseMontant = 20, TauxTva = 0.2m });

        Assert.Equal((20m, 180m, 216m), (devisLigne.RemiseMontant, devisLigne.MontantHT, devisLigne.MontantTTC));
        Assert.Equal((20m, 180m, 216m), (factureLigne.RemiseMontant, factureLigne.MontantHT, factureLigne.MontantTTC));
    }

    [Fact]
    public void QuoteAndInvoiceLines_TypedDiscountRateSetsTheAmount_TitleCarriesNoAmount()
    {
        // The quote line gets no VAT rate, so its assertions check only the discount, HT and TTC
        // after it becomes a title.
        var devisLigne = new BDevisLigneToEdit { PrixUnitaireHT = 100, Quantite = 2, RemiseMontant = 20 };
        var factureLigne = new BFactureLigneToEdit { TauxTva = 0.2m, PrixUnitaireHT = 100, Quantite = 2, RemiseMontant = 20 };
        Assert.True(devisLigne.IsIncludedInTotal);

        // A 25% rate on 200 makes a discount of 50 and HT 150, replacing the 20 set before.
        devisLigne.TauxRemise = 25;
        factureLigne.TauxRemise = 25;

        Assert.Equal((50m, 150m), (devisLigne.RemiseMontant, devisLigne.MontantHT));
        Assert.Equal((50m, 150m), (factureLigne.RemiseMontant, factureLigne.MontantHT));

        // Turning a line into a title clears its discount and brings TTC to 0.
        devisLigne.IsTitle = true;
        factureLigne.IsTitle = true;

        Assert.Equal((null, 0m), (devisLigne.RemiseMontant, devisLigne.MontantTTC));
        Assert.Equal((null, 0m), (factureLigne.RemiseMontant, factureLigne.MontantTTC));
    }

    [Fact]
    public void MapTo_MapsDataOnSuccessAndKeepsMessageAndStatusOnFailure()
    {
        var mapper = BuildMapper();

        var ok = ApiResult<VatToEdit>.Ok(new VatToEdit { Id = 3, Rate = 0.2m }).MapTo<VatToEdit, BVatToEdit>(mapper);
        // A failed result carries a message and status 403. MapTo must pass both through and leave
        // Data null instead of mapping it.
        var failed = ApiResult<VatToEdit>.Failure("Accès refusé", 403).MapTo<VatToEdit, BVatToEdit>(mapper);

        Assert.True(ok.IsSuccess);
        Assert.Equal(0.2m, ok.Data!.Rate);
        Assert.False(failed.IsSuccess);
        Assert.Null(failed.Data);
        Assert.Equal(("Accès refusé", 403), (failed.ErrorMessage, failed.StatusCode));
    }

    [Fact]
    public void AccountStore_SwitchCompany_SendsCompanyChangedOnlyForAnotherCompany()
    {
        var store = new ERPAccountStore();
        var received = new List<int>();
        // The recipient is held in a local, so the weak-reference messenger keeps it registered
        // for the whole test.
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<object, CompanyChangedMessage>(recipient, (_, m) => received.Add(m.CurrentCompany.Id));
        try
        {
            store.SwitchCompany(new AppCompanyToList { Id = 1 });
            // Switching again to company 1 sends nothing, so only 1 and then 2 arrive.
            store.SwitchCompany(new AppCompanyToList { Id = 1 });
            store.SwitchCompany(new AppCompanyToList { Id = 2 });
        }
        finally
        {
            // Unregistering in finally removes this handler from the process-wide default
            // messenger even if a switch throws.
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }

        Assert.Equal([1, 2], received);
        Assert.Equal(2, store.CurrentCompanyId);
    }

    [Fact]
    public void AccountStore_HasRequiredPermission_TestsTheUserRights()
    {
        var store = new ERPAccountStore();
        // With no permission requested, access is allowed even when no user is set. Any real right
        // is refused while no user is set.
        Assert.True(store.HasRequiredPermission(null));
        Assert.False(store.HasRequiredPermission(AccessRights.Devis_Read));

        store.CurrentUser = new BAuthenticatedUser { AccessRights = (long)AccessRights.Devis_Read };

        Assert.True(store.HasRequiredPermission(AccessRights.Devis_Read));
        // AccessRights.None is granted to this user, as is the one right the user holds, while
        // other rights are refused.
        Assert.True(store.HasRequiredPermission(AccessRights.None));
        Assert.False(store.HasRequiredPermission(AccessRights.Facturation_Read));
    }
}
