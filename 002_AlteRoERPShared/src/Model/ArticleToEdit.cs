/*
 * Holds one article for editing: identifiers, caption, family code and family link, sale and
 * purchase prices, unit label, rich and plain descriptions, and attached files. The trailing
 * comments map each field to the column it corresponds to. The attachment list starts empty, so a
 * new instance can be filled without a null check.
 */
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
    public class ArticleToEdit
    {
        // ── Identifiants ────────────────────────────────────────────────
        public int? Id { get; set; }                                        // PK Accecia.AppArticle
        public int CompanyId { get; set; }
        public Guid? EbpUniqueArticleId { get; set; }                       // UniqueArticleId GESCOM
        public string? EbpId { get; set; }                                  // Table_Art.ARTID
        public string? Caption { get; set; }                                // Table_Art.ARTLIB

        // ── Famille ─────────────────────────────────────────────────────
        public string? EbpFamilyId { get; set; }                            // Table_Art.FAMCODE
        public int? ArticleFamilyId { get; set; }                           // FK AppArticleFamily

        // ── Prix ────────────────────────────────────────────────────────
        public decimal? SalePriceHt { get; set; }                           // Table_Art.ARTVALVTEHT
        /// <summary>
        /// Both prices are nullable, so an article with no price stays distinct from one priced at
        /// zero.
        /// </summary>
        public decimal? PurchasePriceHt { get; set; }                       // Table_Art.ARTPRIXACHTHT
        public string? UnitId { get; set; }                                 // Table_Uni.UNILIB

        // ── Description ─────────────────────────────────────────────────
        public string? Descom { get; set; }                                 // HTML brut (AppHtmlDescription)
        public string? DescomClear { get; set; }                            // Texte brut (StripHtml)

        // ── Attachements ────────────────────────────────────────────────
        public List<AppFileInfoToList> Attachments { get; set; } = new();
    }
}
