/*
 * Holds one contact of an entity within a company: name, first name, email, phones, function,
 * optional external GUID, and flags for main invoicing and main delivery contact.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
    public class ContactToEdit
    {
        public int? Id { get; set; }
        public int? EntityId { get; set; }
        public int CompanyId { get; set; }

        public Guid? EbpUniqueContactId { get; set; }
        public string? Name { get; set; }          // NOM
        public string? FirstName { get; set; }     // PRENOM
        public string? Email { get; set; }         // EMAIL
        public string? Phone { get; set; }         // TELDIRECT
        public string? CellPhone { get; set; }     // Mobile
        public string? Function { get; set; }      // Fonction

        /// <summary>
        /// Both flags start false on a new instance.
        /// </summary>
        public bool IsMainInvoicing { get; set; } = false;
        public bool IsMainDelivery { get; set; } = false;

    }
}
