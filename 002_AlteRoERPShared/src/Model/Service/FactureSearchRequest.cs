/*
 * Holds Facture search filters on top of BaseSearchRequest: the company, an optional entity and
 * document type, a status given as one short or as a StatutFacture list, document and DateEcheance
 * ranges, and export id and state.
 */
using Accecia.Framework.Net.Core.Model.Service;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Shared.Model.Service;

public class FactureSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? EntityId { get; set; }
    public short? DocumentType { get; set; }
    public short? Statut { get; set; }
    public List<StatutFacture> StatutList { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime? DateEcheanceFrom { get; set; }
    public DateTime? DateEcheanceTo { get; set; }
    public int? ExportId { get; set; }
    public bool? IsExported { get; set; }
    /// <summary>
    /// These are two separate flags for EBP history rows, and both are false by default.
    /// </summary>
    public bool IncludeEbpHistory { get; set; }
    public bool OnlyEbpHistory { get; set; }
}
