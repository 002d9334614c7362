/*
 * Holds the editable fields of a BDealToEdit form as observable properties generated by
 * CommunityToolkit.Mvvm. The Chantier, Facturation and DonneurOrdre addresses are each stored
 * twice, as a nullable id and as a selected BAddressToEdit. Partial change hooks keep each id and
 * selection pair in step. Choosing an address writes its Id, and clearing the id clears the
 * selection. Actors and attachments start as empty lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Extensions;
using AlteRo.ERP.Shared.Model;
using System.Collections.ObjectModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BDealToEdit : Accecia.Framework.Net.UI.Core.Model.BObjectWithId
    {
        public BDealToEdit()
        {
        }

        /// <summary>
        /// CompanyId and EbpId are plain auto-properties, so unlike the generated ones they raise
        /// no change notification.
        /// </summary>
        public int CompanyId { get; set; }

        public string EbpId { get; set; }

        [ObservableProperty]
        string caption;

        [ObservableProperty]
        DateTime? dealDate;

        [ObservableProperty]
        decimal? predictedCosts;

        [ObservableProperty]
        decimal? predictedSales;

        [ObservableProperty]
        int? addressId_Chantier;

        // Permet de compléter automatiquement l'id
        partial void OnAddressId_ChantierChanged(int? value)
        {
            // Only a null id clears the selection. Setting a non-null id leaves
            // SelectedAddress_Chantier unchanged, so no address is looked up from the id here.
            if (!value.HasValue)
            {
                SelectedAddress_Chantier = null;
            }
        }

        [ObservableProperty]
        BAddressToEdit? selectedAddress_Chantier;

        // Permet de compléter automatiquement l'id
        partial void OnSelectedAddress_ChantierChanged(BAddressToEdit? value)
        {
            // Choosing null writes a null id, which re-enters OnAddressId_ChantierChanged and sets
            // the selection to null again. The generated setter sees no change, so the cycle stops
            // there.
            AddressId_Chantier = value?.Id;
        }

        /// <summary>
        /// Same id and selection pairing as the Chantier pair, with the same null-clearing rule.
        /// </summary>
        [ObservableProperty]
        int? addressId_Facturation;

        // Permet de compléter automatiquement l'id
        partial void OnAddressId_FacturationChanged(int? value)
        {
            if (!value.HasValue)
            {
                SelectedAddress_Facturation = null;
            }
        }

        [ObservableProperty]
        BAddressToEdit? selectedAddress_Facturation;

        // Permet de compléter automatiquement l'id
        partial void OnSelectedAddress_FacturationChanged(BAddressToEdit? value)
        {
            AddressId_Facturation = value?.Id;
        }

        /// <summary>
        /// Third pairing, identical in behaviour to the two above.
        /// </summary>
        [ObservableProperty]
        int? addressId_DonneurOrdre;

        // Permet de compléter automatiquement l'id
        partial void OnAddressId_DonneurOrdreChanged(int? value)
        {
            if (!value.HasValue)
            {
                SelectedAddress_DonneurOrdre = null;
            }
        }

        [ObservableProperty]
        BAddressToEdit? selectedAddress_DonneurOrdre;

        // Permet de compléter automatiquement l'id
        partial void OnSelectedAddress_DonneurOrdreChanged(BAddressToEdit? value)
        {
            AddressId_DonneurOrdre = value?.Id;
        }

        /// <summary>
        /// Both lists start empty rather than null, so bindings can enumerate them immediately.
        /// </summary>
        [ObservableProperty]
        ObservableCollection<DealActorToList> actors = [];

        [ObservableProperty]
        List<AppFileInfoToList> attachments = [];
    }
}
