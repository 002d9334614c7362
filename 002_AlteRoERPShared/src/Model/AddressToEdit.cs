/*
 * Carries one editable address of an entity within a company: up to four address lines, postcode,
 * city, country, optional coordinates, and flags for the main contractor, invoicing and delivery
 * roles, which all start false.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
    public class AddressToEdit
    {
        public int? Id { get; set; }
        public int? EntityId { get; set; }
        public int CompanyId { get; set; }

        public int EbpTypeId { get; set; }
        public Guid? EbpUniqueAddressId { get; set; }

        public string? Address1 { get; set; }
        public string? Address2 { get; set; }
        public string? Address3 { get; set; }
        public string? Address4 { get; set; }
        public string? ZipCode { get; set; }
        public string? City { get; set; }
        /// <summary>
        /// A new instance starts with FR as its country code rather than null.
        /// </summary>
        public string? CountryIsoCode { get; set; } = "FR";

        public bool IsMainContractor { get; set; } = false;
        public bool IsMainInvoicing { get; set; } = false;
        public bool IsMainDelivery { get; set; } = false;

        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
