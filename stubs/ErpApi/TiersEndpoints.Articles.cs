// Stand-in for the ERP API server: the article catalogue and its families.
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

public static partial class TiersEndpoints
{
    public record ArticleFileRequest(int ArticleId, int AppFileId);

    private static void MapArticles(WebApplication app)
    {
        string A(string action) => Route(ERPRoutes.ArticleController, action);

        app.MapPost(A(ERPRoutes.Article_Search), (ArticleSearchRequest request, Store store) =>
        {
            var families = store.Of<ArticleFamilyToEdit>().All().ToDictionary(f => f.Id!.Value);
            var rows = store.Of<ArticleToEdit>().All()
                .Where(a => a.CompanyId == request.CompanyId
                    && (request.ArticleFamilyId == null || a.ArticleFamilyId == request.ArticleFamilyId)
                    && (request.ArticleFamilyIds is not { Length: > 0 } || a.ArticleFamilyId is int f && request.ArticleFamilyIds.Contains(f)))
                .Select(a =>
                {
                    var row = Copy<ArticleToList>(a);
                    var family = a.ArticleFamilyId is int f ? families.GetValueOrDefault(f) : null;
                    (row.ArticleFamilyCaption, row.EbpFamilyId) = (family?.Caption, family?.EbpId ?? a.EbpFamilyId);
                    return row;
                });
            return ErpApiServer.Page<ArticleSearchResponse, ArticleToList>(request, rows, a => [a.EbpId, a.Caption, a.DescomClear, a.ArticleFamilyCaption]);
        });

        app.MapGet(A(ERPRoutes.Article_GetForEdit), (int articleId, Store store) =>
            store.Of<ArticleToEdit>().Get(articleId) is { } article ? Results.Ok(article) : ErpApiServer.NotFound("Article introuvable."));

        // Attachments change only through the link routes.
        app.MapPost(A(ERPRoutes.Article_Edit), (ArticleToEdit article, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(article.Caption)) return ErpApiServer.BadRequest("Le libellé de l'article est obligatoire.");
            ArticleToEdit? stored = null;
            if (article.Id > 0 && (stored = store.Of<ArticleToEdit>().Get(article.Id.Value)) == null) return ErpApiServer.NotFound("Article introuvable.");
            article.Attachments = stored?.Attachments ?? [];
            return Results.Ok(store.Of<ArticleToEdit>().Save(article));
        });

        app.MapPost(A(ERPRoutes.Article_Delete), (DeleteRequest request, Store store) =>
        {
            if (store.Of<ArticleToEdit>().Get(request.Id) == null) return Results.Ok(DeleteResult.NotFound);
            if (store.Of<DevisToEdit>().All().Any(d => d.Lignes?.Any(l => l.ArticleId == request.Id) == true)
                || store.Of<FactureToEdit>().All().Any(f => f.Lignes?.Any(l => l.ArticleId == request.Id) == true)
                || store.Of<ContractToEdit>().All().Any(c => c.Lines?.Any(l => l.ArticleId == request.Id) == true))
                return Results.Ok(DeleteResult.InUse);
            store.Of<ArticleToEdit>().Delete(request.Id);
            return Results.Ok(DeleteResult.Success);
        });

        app.MapPost(A(ERPRoutes.Article_LinkFile), (ArticleFileRequest request, Store store)
            => LinkFile<ArticleToEdit>(store, request.ArticleId, request.AppFileId, true, a => a.Attachments, "Article introuvable."));
        app.MapPost(A(ERPRoutes.Article_UnlinkFile), (ArticleFileRequest request, Store store)
            => LinkFile<ArticleToEdit>(store, request.ArticleId, request.AppFileId, false, a => a.Attachments, "Article introuvable."));

        app.MapGet(A(ERPRoutes.ArticleFamily_Search), (int companyId, Store store) =>
            store.Of<ArticleFamilyToEdit>().All().Where(f => f.CompanyId == companyId).OrderBy(f => f.Caption).Select(Copy<ArticleFamilyToList>).ToList());

        app.MapGet(A(ERPRoutes.ArticleFamily_GetForEdit), (int id, Store store) =>
            store.Of<ArticleFamilyToEdit>().Get(id) is { } family ? Results.Ok(family) : ErpApiServer.NotFound("Famille d'articles introuvable."));

        app.MapPost(A(ERPRoutes.ArticleFamily_Edit), (ArticleFamilyToEdit family, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(family.Caption)) return ErpApiServer.BadRequest("Le libellé de la famille est obligatoire.");
            if (family.Id > 0 && store.Of<ArticleFamilyToEdit>().Get(family.Id.Value) == null) return ErpApiServer.NotFound("Famille d'articles introuvable.");
            return Results.Ok(store.Of<ArticleFamilyToEdit>().Save(family));
        });

        app.MapPost(A(ERPRoutes.ArticleFamily_Delete), (DeleteRequest request, Store store) =>
        {
            if (store.Of<ArticleFamilyToEdit>().Get(request.Id) == null) return Results.Ok(DeleteResult.NotFound);
            if (store.Of<ArticleToEdit>().All().Any(a => a.ArticleFamilyId == request.Id)) return Results.Ok(DeleteResult.InUse);
            store.Of<ArticleFamilyToEdit>().Delete(request.Id);
            return Results.Ok(DeleteResult.Success);
        });
    }
}
