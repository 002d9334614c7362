/*
 * Search result carrying SaleDocumentToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class SaleDocumentSearchResponse : BaseSearchResponse<SaleDocumentToList>
{
}
