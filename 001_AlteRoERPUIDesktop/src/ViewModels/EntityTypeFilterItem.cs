/*
 * Pairs an optional entity type with a display label for filtering.
 */
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    public record EntityTypeFilterItem(
        EntityType? EbpTypeId,
        string Label);
}
