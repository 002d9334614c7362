using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// An address type with the label shown for it.
    /// </summary>
    public record AddressTypeFilterItem(
        AddressType EbpTypeId,
        string Label);
}
