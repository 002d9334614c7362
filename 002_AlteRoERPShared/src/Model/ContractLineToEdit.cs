/*
 * Holds one contract line with its contract and article links, description, quantity and unit
 * price before tax.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
    public class ContractLineToEdit
    {
        public int? Id { get; set; }
        public int CompanyId { get; set; }

        public Guid? EbpUniqueContractLineId { get; set; }

        // Pièce rattachée à la ligne (FK vers AppContract)
        public int? ContractId { get; set; }

        // Référence article  
        public int? ArticleId { get; set; }

        public string? Description { get; set; }
        /// <summary>
        /// Quantity and price are not nullable and start at zero; no line total is stored.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal UnitPriceHt { get; set; }
    }
}
