/*
 * Search request and response for articles, scoped to a company with optional filters on one
 * article family or on several.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class ArticleSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? ArticleFamilyId { get; set; }
    public int[]? ArticleFamilyIds { get; set; }
}

public class ArticleSearchResponse : BaseSearchResponse<ArticleToList>
{
}
