/*
 * Sale document filters: a company, an optional entity and an optional short document type code.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class SaleDocumentSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? EntityId { get; set; }
    public short? DocumentType { get; set; }
}
