/*
 * Search result carrying PurchaseDocumentToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class PurchaseDocumentSearchResponse : BaseSearchResponse<PurchaseDocumentToList>
{
}
