/*
 * Holds Devis search filters on top of BaseSearchRequest: the company, an optional entity, a
 * status given as one short or as a StatutDevis list, document and validity date ranges, and user
 * and seller filters.
 */
using Accecia.Framework.Net.Core.Model.Service;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Shared.Model.Service;

public class DevisSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? EntityId { get; set; }
    public short? Statut { get; set; }
    public List<StatutDevis> StatutList { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime? DateValiditeFrom { get; set; }
    public DateTime? DateValiditeTo { get; set; }
    public int? UserId { get; set; }
    public int? SellerUserId { get; set; }
    public List<int> SellerUserIds { get; set; }
    /// <summary>
    /// These are two separate flags for EBP history rows, and both are false by default.
    /// </summary>
    public bool IncludeEbpHistory { get; set; }
    public bool OnlyEbpHistory { get; set; }
}
