/*
 * Holds one address for lists: ids, EBP type and unique id, up to four address lines, zip code,
 * city, country code, and flags for main contractor, invoicing and delivery roles.
 * DisplayedAddress builds multi-line text from whichever fields are set.
 */
using System;
using AlteRo.ERP.Shared.Model.Enums;

namespace AlteRo.ERP.Shared.Model
{
	public class AddressToList
	{
		public int Id { get; set; }
		public int? EntityId { get; set; }
		public int CompanyId { get; set; }

		public AddressType EbpTypeId { get; set; }
		public Guid? EbpUniqueAddressId { get; set; }

		public string? Address1 { get; set; }
		public string? Address2 { get; set; }
		public string? Address3 { get; set; }
		public string? Address4 { get; set; }
		public string? ZipCode { get; set; }
		public string? City { get; set; }
		/// <summary>
		/// Starts as "FR" but can still be set to null.
		/// </summary>
		public string? CountryIsoCode { get; set; } = "FR";
		public bool IsMainContractor { get; set; }
		public bool IsMainInvoicing { get; set; }
		public bool IsMainDelivery { get; set; }
		public string DisplayedAddress
		{
			get
			{
				string result = string.Empty;
				// Every non-null line is added with a newline, even an empty string. Zip code and
				// city share one line only when either is set. Example: Address1 "1 rue", ZipCode
				// "75000", City null gives "1 rue", a newline, then "75000". The trailing newline
				// characters are trimmed at the end.
				if(Address1 != null)
				{
					result += Address1 + Environment.NewLine;
				}
				if(Address2 != null)
				{
					result += Address2 + Environment.NewLine;
				}
				if(Address3 != null)
				{
					result += Address3 + Environment.NewLine;
				}
				if(Address4 != null)
				{
					result += Address4 + Environment.NewLine;
				}
				string ville = string.Empty;
				if(ZipCode != null)
				{
					ville += ZipCode + " ";
				}
				if(City != null)
				{
					ville += City + " ";
				}
				if(!string.IsNullOrEmpty(ville))
				{
					result += ville.TrimEnd(' ') + Environment.NewLine;
				}
				return result.TrimEnd(Environment.NewLine.ToCharArray());
			}
		}
	}
}
