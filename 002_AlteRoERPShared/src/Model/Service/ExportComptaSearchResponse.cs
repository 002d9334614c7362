/*
 * Search result carrying ExportComptaToList rows through BaseSearchResponse.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class ExportComptaSearchResponse : BaseSearchResponse<ExportComptaToList>
{
}
