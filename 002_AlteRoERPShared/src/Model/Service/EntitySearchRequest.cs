/*
 * Entity search filters: a required company, plus an optional EntityType, an optional active state
 * and an optional list of entity ids.
 */
using Accecia.Framework.Net.Core.Model.Service;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model.Service;

public class EntitySearchRequest : BaseSearchRequest
{
    public int CompanyId { get; set; }
    public EntityType? EbpTypeId { get; set; }
    public EntityActiveState? ActiveState { get; set; }
    public List<int> EntityIdsToSearch { get; set; }
}
