/*
 * Holds a business entity for editing with identifiers, tax numbers, accounting code, typology and
 * active state, plus its addresses, contacts and attachments, all starting as empty lists.
 */
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model.Enums;
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
    public class EntityToEdit
    {
        public int? Id { get; set; }
        public int CompanyId { get; set; }

        /// <summary>
        /// EbpId has no default and stays null on a new instance, while Name starts empty.
        /// </summary>
        public string EbpId { get; set; }
        public Guid? EbpUniqueEntityId { get; set; }

        public EntityType EbpTypeId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Siren { get; set; }
        public string? Siret { get; set; }
        public string? VatNumber { get; set; }
        public string? CodeComptable { get; set; }
        public int CustomerTypology { get; set; }
        public EntityActiveState ActiveState { get; set; }

        public List<AddressToEdit> Addresses { get; set; } = new();
        public List<ContactToEdit> Contacts { get; set; } = new();
        public List<AppFileInfoToList> Attachments { get; set; } = new();
    }
}
