/*
 * An editable entity record with generated change-notifying fields plus address, contact and
 * attachment lists. Computed accessors return the first address flagged as main contractor,
 * invoicing or delivery. MapPapiToEntity merges a company lookup result into an entity. It updates
 * the name, Siren, derived VAT number and Siret, and creates or overwrites the main contractor
 * address from the headquarters data.
 */
using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Enums;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BEntityToEdit : BObjectWithId
    {
        public int CompanyId { get; set; }
        public string? EbpId { get; set; }
        public Guid? EbpUniqueEntityId { get; set; }

        [ObservableProperty]
        EntityType ebpTypeId;

        [ObservableProperty]
        string name = string.Empty;

        [ObservableProperty]
        string siren;

        [ObservableProperty]
        string siret;

        [ObservableProperty]
        string vatNumber;

        [ObservableProperty]
        string codeComptable;

        [ObservableProperty]
        int customerTypology;

        [ObservableProperty]
        EntityActiveState activeState;

        [ObservableProperty]
        List<BAddressToEdit>? addresses = new List<BAddressToEdit>();

        [ObservableProperty]
        List<BContactToEdit>? contacts = new List<BContactToEdit>();

        [ObservableProperty]
        List<AppFileInfoToList>? attachments = new List<AppFileInfoToList>();

        /// <summary>
        /// These accessors are computed and return null when the list is null or no address carries
        /// the flag, so bound views only refresh when notified explicitly.
        /// </summary>
        public BAddressToEdit? MainContractorAddress =>
            Addresses?.FirstOrDefault(a => a.IsMainContractor);
        public BAddressToEdit? MainInvoicingAddress =>
            Addresses?.FirstOrDefault(a => a.IsMainInvoicing);
        public BAddressToEdit? MainDeliveryAddress =>
            Addresses?.FirstOrDefault(a => a.IsMainDelivery);

        public static void MapPapiToEntity(PAPICompanyResult papi, BEntityToEdit entity)
        {
            // A null argument on either side leaves everything unchanged.
            if (papi is null || entity is null)
            {
                return;
            }

            var papiName = papi.NomRaisonSociale ?? papi.NomComplet ?? string.Empty;
            // The name is replaced only when the current name does not already contain the lookup
            // name, ignoring case, so a longer local name is kept.
            if (!string.IsNullOrWhiteSpace(papiName) &&
                !entity.Name.Contains(papiName, StringComparison.InvariantCultureIgnoreCase))
            {
                entity.Name = papi.NomRaisonSociale ?? papi.NomComplet ?? string.Empty;
            }

            // Siren is always overwritten, even with null, but the VAT number is only recomputed
            // from a non-empty Siren, otherwise the previous value stays.
            entity.Siren = papi.Siren;
            if (!string.IsNullOrEmpty(papi.Siren))
            {
                entity.VatNumber = papi.Siren.CalculateTvaIntra();
            }

            if (papi.Siege != null)
            {
                entity.Siret = papi.Siege.Siret;

                // When no main contractor address exists, a new one is flagged main for all three
                // roles, so the headquarters serves contractor, invoicing and delivery.
                var address = entity.Addresses.FirstOrDefault(a => a.IsMainContractor);
                if (address is null)
                {
                    address = new BAddressToEdit
                    {
                        IsMainContractor = true,
                        IsMainInvoicing = true,
                        IsMainDelivery = true
                    };
                    entity.Addresses.Add(address);
                }

                var addr1 = papi.Siege.Adresse ?? "";
                var zip = papi.Siege.CodePostal ?? "";
                var city = papi.Siege.LibelleCommune ?? "";
                var apiAddress = addr1;
                // Zip and city are cut from the street line: "12 rue X 75001 Paris" becomes "12
                // rue X  Paris", then "12 rue X  ", then trimming gives "12 rue X".
                if (!string.IsNullOrEmpty(zip))
                {
                    apiAddress = apiAddress.Replace(zip, string.Empty);
                }
                if (!string.IsNullOrEmpty(city))
                {
                    apiAddress = apiAddress.Replace(city, string.Empty);
                }
                apiAddress = apiAddress
                    .TrimEnd(',', ' ')
                    .Trim();

                address.Address1 = apiAddress;
                address.ZipCode = zip;
                address.City = city;
                address.CountryIsoCode = "FR";

                // MainContractorAddress is computed, so this notification makes bindings re-read
                // the added or edited address.
                entity.OnPropertyChanged(nameof(MainContractorAddress));
            }
        }
    }
}
