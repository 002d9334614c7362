/*
 * Export search filters: a company and a date range whose two ends are both nullable.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class ExportComptaSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
