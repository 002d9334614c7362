using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class ReglementSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public int? FactureId { get; set; }
    public DateTime? DateFrom { get; set; }
    /// <summary>
    /// Separate from the manifestation date range below, so the two ranges can be combined.
    /// </summary>
    public DateTime? DateTo { get; set; }
    /// <summary>Date manifestation (date de comptabilisation EBP).</summary>
    public DateTime? DateManifFrom { get; set; }
    /// <summary>Date manifestation (date de comptabilisation EBP).</summary>
    public DateTime? DateManifTo { get; set; }
    /// <summary>Afficher les règlements automatiques (importés EBP).</summary>
    public bool ShowAutomatic { get; set; } = true;
    /// <summary>Afficher les règlements manuels (saisis dans l'app).</summary>
    public bool ShowManual { get; set; } = true;
}
