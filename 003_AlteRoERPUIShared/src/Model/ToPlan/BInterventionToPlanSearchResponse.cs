/*
 * Gives the generic search response a concrete type for planning rows.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.UI.Shared.Model.ToPlan
{
    public class BInterventionToPlanSearchResponse : BaseSearchResponse<BInterventionToPlan>
    {
    }
}
