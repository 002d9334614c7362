/*
 * VAT search filtered only by company, on top of BaseSearchRequest.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class VatSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }

}
