/*
 * Holds an article family's local and external identifiers with its caption, which has no default
 * and stays null until set.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
    public class ArticleFamilyToEdit
    {
        public int? Id { get; set; }
        public int CompanyId { get; set; }
        public Guid? EbpUniqueArticleFamilyId { get; set; }
        public string? EbpId { get; set; }
        public string Caption { get; set; }
    }
}
