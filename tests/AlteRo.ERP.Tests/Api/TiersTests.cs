/*
 * Tests third-party entities with their addresses and contacts, geocoding from stored addresses,
 * article attachments and article families. Everything runs through the shared fixture's service.
 * Unique adds a GUID to each name, so searches by SearchTerm find only what the current test
 * created, even though data persists in the database. The helpers create an entity with given
 * addresses, an article family, and an article priced 12.5 HT in an optional family. They return
 * ids without checking success.
 */
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Model.Enums;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.Tests.Api;

[Collection("Api")]
public class TiersTests(ApiFixture api)
{
    private const int C = ApiFixture.CompanyId;
    private IERPService Service => api.Service;

    /// <summary>
    /// The "N" format writes the GUID as 32 hex digits with no hyphens, so the result is one
    /// searchable word after the prefix.
    /// </summary>
    private static string Unique(string prefix) => $"{prefix} {Guid.NewGuid():N}";

    /// <summary>
    /// The params array is copied into Addresses, so calling with no addresses creates an entity
    /// that has none.
    /// </summary>
    private async Task<int> NewEntity(string name, params BAddressToEdit[] addresses)
        => (await Service.Entity_EditAsync(new BEntityToEdit { CompanyId = C, Name = name, Addresses = [.. addresses] })).Data!.Value;

    private async Task<int> NewFamily(string caption)
        => (await Service.ArticleFamily_EditAsync(new BFamilleArticleToEdit { CompanyId = C, Caption = caption })).Data!.Value;

    private async Task<int> NewArticle(string caption, int? familyId)
        => (await Service.Article_EditAsync(new BArticleToEdit { CompanyId = C, Caption = caption, ArticleFamilyId = familyId, SalePriceHt = 12.5m })).Data!.Value;

    [Fact]
    public async Task Entity_WithAddressAndContact_RoundTripsListsItsMainContactAndCityAndIsDeleted()
    {
        string name = Unique("Tiers");
        var saved = await Service.Entity_EditAsync(new BEntityToEdit
        {
            CompanyId = C, Name = name, Siret = "12345678900011",
            Addresses = [new() { Address1 = "1 rue des Lilas", ZipCode = "69001", City = "Lyon", IsMainInvoicing = true }],
            Contacts = [new() { FirstName = "Jeanne", Name = "Martin", IsMainInvoicing = true }]
        });
        int id = saved.Data!.Value;

        var entity = (await Service.Entity_GetForEditAsync(id)).Data!;
        Assert.Equal(name, entity.Name);
        // The nested address comes back with its own id and the entity's id, which shows that
        // saving an entity also saves its addresses.
        var address = Assert.Single(entity.Addresses!);
        Assert.True(address.Id > 0);
        Assert.Equal((id, "Lyon"), (address.EntityId, address.City));
        Assert.Equal("Martin", Assert.Single(entity.Contacts!).Name);

        // An address added through its own route shows in the entity and, as the new main
        // invoicing address, takes the flag off the first one and becomes the listed city.
        var second = await Service.Address_EditAsync(new BAddressToEdit { EntityId = id, ZipCode = "38000", City = "Grenoble", IsMainInvoicing = true });
        Assert.True(second.IsSuccess, second.ErrorMessage);
        Assert.Equal(2, (await Service.Entity_GetForEditAsync(id)).Data!.Addresses!.Count);
        // The first address is read again by its id and no longer has the main invoicing flag.
        Assert.False((await Service.Address_GetForEditAsync(address.Id!.Value)).Data!.IsMainInvoicing);
        // The address search by entity counts both addresses, the nested one and the one added
        // separately.
        Assert.Equal(2, (await Service.Address_SearchAsync(new() { CompanyId = C, EntityId = id })).Data!.TotalItemsCount);
        Assert.Equal("Jeanne", Assert.Single((await Service.Contact_SearchAsync(new() { CompanyId = C, EntityId = id })).Data!.Items).FirstName);

        var row = Assert.Single((await Service.Entity_SearchAsync(new() { CompanyId = C, SearchTerm = name })).Data!.Items);
        // MainContactName joins first name and name. City and zip come from the current main
        // invoicing address, which is now Grenoble rather than Lyon.
        Assert.Equal(("Jeanne Martin", "Grenoble", "38000"), (row.MainContactName, row.MainAddressCity, row.MainAddressZipCode));
        // Filtering by supplier type returns nothing, because this entity was saved without that
        // type.
        Assert.Empty((await Service.Entity_SearchAsync(new() { CompanyId = C, SearchTerm = name, EbpTypeId = EntityType.Supplier })).Data!.Items);
        Assert.Equal(DeleteResult.Success, (await Service.Entity_DeleteAsync(id)).Data);
    }

    [Fact]
    public async Task RegisterFill_OnAnExistingEntity_ReplacesItsMainAddressOnSave()
    {
        int id = await NewEntity(Unique("Tiers"), new BAddressToEdit { Address1 = "1 vieille rue", City = "Bourg", IsMainContractor = true });
        var entity = (await Service.Entity_GetForEditAsync(id)).Data!;

        // The register result is mapped onto the loaded entity. Its seat address "3 rue du Port
        // 13002 Marseille" is expected to end up with the zip and commune stripped from Address1.
        // After saving, the entity has one address in place of the old one, and it keeps the main
        // contractor flag.
        BEntityToEdit.MapPapiToEntity(new PAPICompanyResult { Siren = "123456789", Siege = new() { Adresse = "3 rue du Port 13002 Marseille", CodePostal = "13002", LibelleCommune = "Marseille" } }, entity);
        Assert.True((await Service.Entity_EditAsync(entity)).IsSuccess);

        var address = Assert.Single((await Service.Entity_GetForEditAsync(id)).Data!.Addresses!);
        Assert.Equal(("3 rue du Port", "13002", "Marseille", true), (address.Address1, address.ZipCode, address.City, address.IsMainContractor));
    }

    [Fact]
    public async Task Geocode_AnswersFromTheStoredAddressThatMatchesTheText()
    {
        string city = Unique("Ville");
        await NewEntity(Unique("Tiers"), new BAddressToEdit { Address1 = "8 quai Perrache", ZipCode = "69002", City = city, Latitude = 45.75, Longitude = 4.82 });

        // The text joins street, zip and the unique city with spaces, matching the stored address,
        // so the stored coordinates are returned. Text that matches no stored address gives 404.
        var point = await Service.Address_GeocodeAsync($"8 quai Perrache 69002 {city}");

        Assert.True(point.IsSuccess, point.ErrorMessage);
        Assert.Equal((45.75, 4.82), (point.Data!.Latitude, point.Data.Longitude));
        Assert.Equal(404, (await Service.Address_GeocodeAsync(Unique("Nulle part"))).StatusCode);
    }

    [Fact]
    public async Task AddFile_LinksTheUploadedFileToTheArticleAndKeepsItAcrossEdits()
    {
        int articleId = await NewArticle(Unique("Article"), null);
        // The GUID keeps the temp file name unique. Its name without the extension is what the
        // attachment is expected to show as Name.
        string path = Path.Combine(Path.GetTempPath(), $"notice_{Guid.NewGuid():N}.pdf");
        await File.WriteAllBytesAsync(path, "%PDF-1.4 notice"u8.ToArray());
        // The finally block deletes the temp file even when an assertion inside fails.
        try
        {
            var added = await Service.Article_AddFileAsync(articleId, path);
            Assert.True(added.IsSuccess, added.ErrorMessage);

            var article = (await Service.Article_GetForEditAsync(articleId)).Data!;
            var attachment = Assert.Single(article.Attachments);
            // AppFileId must equal the id returned by AddFile. The extension keeps its leading
            // dot.
            Assert.Equal((added.Data!.Value, Path.GetFileNameWithoutExtension(path), ".pdf"), (attachment.AppFileId, attachment.Name, attachment.Extension));

            // The screen never sends attachments back, so saving the article keeps them.
            article.SalePriceHt = 20m;
            Assert.True((await Service.Article_EditAsync(article)).IsSuccess);
            Assert.Single((await Service.Article_GetForEditAsync(articleId)).Data!.Attachments);

            // Unlinking returns true, and the article then has no attachments; the uploaded file
            // id is not reused afterwards.
            Assert.True((await Service.Article_UnlinkFileAsync(articleId, added.Data.Value)).Data);
            Assert.Empty((await Service.Article_GetForEditAsync(articleId)).Data!.Attachments);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task ArticleSearch_FiltersByFamilyAndShowsTheFamilyCaption_ThenArticleAndFamilyAreDeleted()
    {
        string tag = Unique("Rayon");
        int tools = await NewFamily($"{tag} Outils");
        int paint = await NewFamily($"{tag} Peinture");
        int hammer = await NewArticle($"{tag} marteau", tools);
        await NewArticle($"{tag} pinceau", paint);

        // ArticleFamilyIds set to [tools] keeps only the hammer. The empty list below applies no
        // family filter, so both tagged articles match.
        var found = (await Service.Article_SearchAsync(new() { CompanyId = C, SearchTerm = tag, ArticleFamilyIds = [tools] })).Data!;

        var row = Assert.Single(found.Items);
        Assert.Equal(($"{tag} marteau", $"{tag} Outils"), (row.Caption, row.ArticleFamilyCaption));
        Assert.Equal(2, (await Service.Article_SearchAsync(new() { CompanyId = C, SearchTerm = tag, ArticleFamilyIds = [] })).Data!.TotalItemsCount);
        Assert.Contains((await Service.ArticleFamily_SearchAsync(C)).Data!, f => f.Id == paint && f.Caption == $"{tag} Peinture");
        // The hammer is deleted before its family. The paint family and the brush article are left
        // in place.
        Assert.Equal(DeleteResult.Success, (await Service.Article_DeleteAsync(hammer)).Data);
        Assert.Equal(DeleteResult.Success, (await Service.ArticleFamily_DeleteAsync(tools)).Data);
    }
}
