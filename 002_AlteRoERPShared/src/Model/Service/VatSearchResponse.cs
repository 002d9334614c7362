/*
 * Search result carrying VatToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class VatSearchResponse : BaseSearchResponse<VatToList>
{
}
