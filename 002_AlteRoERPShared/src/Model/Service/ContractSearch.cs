using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

/// <summary>
/// Contract search for a company; every other filter is optional and may be left null.
/// </summary>
public class ContractSearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }

    public int? EntityId { get; set; } // Optionnel : Pour filtrer les contrats d'un client précis
    public int? DealId { get; set; } // Optionnel : Pour filtrer les contrats liés à un deal précis
    public List<int>? ContractIdsToSearch { get; set; } // Optionnel : Pour cibler des IDs spécifiques
}

public class ContractSearchResponse : BaseSearchResponse<ContractToList>
{
}
