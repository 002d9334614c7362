/*
 * Edit model for an address: the generated observable properties hold up to four address lines,
 * zip code, city, country code (default "FR") and coordinates, while plain properties hold the
 * identifiers. Each of the three "main" flags notifies a French label that reads empty when the
 * flag is false. DisplayedAddress builds multi-line text from the address fields each time it is
 * read.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BAddressToEdit : BObjectWithId
    {

        /// <summary>
        /// Because of NotifyPropertyChangedFor, a change to this flag also raises a change for its
        /// label, so a bound label refreshes with the flag. The two flags below work the same way.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(IsMainContractorLabel))]
        [ObservableProperty]
        private bool isMainContractor;

        [NotifyPropertyChangedFor(nameof(IsMainInvoicingLabel))]
        [ObservableProperty]
        private bool isMainInvoicing;

        [NotifyPropertyChangedFor(nameof(IsMainDeliveryLabel))]
        [ObservableProperty]
        private bool isMainDelivery;

        public int? EntityId { get; set; }
        public int CompanyId { get; set; }

        public Guid? EbpUniqueAddressId { get; set; }

        [ObservableProperty]
        private int ebpTypeId;

        public string IsMainContractorLabel=> IsMainContractor ? "Principale - Donneur d'ordre" : string.Empty;
        public string IsMainInvoicingLabel => IsMainInvoicing ? "Principale - Facturation" : string.Empty;
        public string IsMainDeliveryLabel => IsMainDelivery ? "Principale - Livraison" : string.Empty;

        public string? DisplayedAddress
        {
            get
            {
                // Each non-null line is added with a newline after it. A line that is empty but
                // not null still adds a blank line.
                string displayed_address = string.Empty;
                if (Address1 != null)
                {
                    displayed_address += Address1 + Environment.NewLine;
                }


                if (Address2 != null)
                {
                    displayed_address += Address2 + Environment.NewLine;
                }

                if (Address3 != null)
                {
                    displayed_address += Address3 + Environment.NewLine;
                }


                if (Address4 != null)
                {
                    displayed_address += Address4 + Environment.NewLine;
                }

                // Zip code and city go on one line. Each is followed by a space, and the last one
                // is trimmed, so with only a city the line is just the city.
                string zipcode_and_city = string.Empty;
                if (ZipCode != null)
                {
                    zipcode_and_city += ZipCode + " ";
                }

                if (City != null)
                {
                    zipcode_and_city += City + " ";
                }

                if (!string.IsNullOrEmpty(zipcode_and_city))
                {
                    displayed_address += zipcode_and_city.TrimEnd(' ') + Environment.NewLine;
                }

                //Supression sauts lignes à la fin de la chaine si existe
                displayed_address = displayed_address.TrimEnd(Environment.NewLine.ToCharArray());

                // Example: Address1 "1 Main St", ZipCode "75001" and City "Paris" build "1 Main
                // St⏎75001 Paris⏎". The trim removes the trailing newline characters, which gives
                // "1 Main St⏎75001 Paris".
                return displayed_address;
            }
        }



        [ObservableProperty]
        private string? address1;

        [ObservableProperty]
        private string? address2;

        [ObservableProperty]
        private string? address3;

        [ObservableProperty]
        private string? address4;

        [ObservableProperty]
        private string? zipCode;

        [ObservableProperty]
        private string? city;

        [ObservableProperty]
        private string countryIsoCode = "FR";

        [ObservableProperty]
        private double? latitude;

        [ObservableProperty]
        private double? longitude;

    }



}
