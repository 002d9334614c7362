/*
 * Declares the service calls the UI uses for each business area, built mostly on a repeated
 * pattern of search, load for edit, save and delete, with link and unlink file calls on several
 * record kinds. Most calls wrap their payload in ApiResult, so callers check success before
 * reading Data, while the security, LDAP and password calls return bare values instead. Searches
 * take a request object and usually an optional cancellation token. Within each area, the load and
 * save calls share one edit model type, so what a load returns can be passed back to the save
 * call. Implementers must also provide whatever IFileService requires.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Model.ToPlan;

namespace AlteRo.ERP.UI.Shared.Services
{
    public interface IERPService : IFileService
    {
        /// <summary>
        /// When the call is made through this interface, these defaults apply whatever defaults an
        /// implementation declares, so passing only the id gives an empty fileName and a .pdf
        /// extension; the public modifier is optional on interface members and changes nothing.
        /// </summary>
        public Task DownloadAndOpenFileAsync(int appFileId, string fileName = "", string extension = ".pdf");

        #region File
        /// <summary>
        /// The raw bytes come inside ApiResult, so check IsSuccess before using Data;
        /// DownloadAndOpenFileAsync is keyed by the same appFileId.
        /// </summary>
        Task<ApiResult<byte[]>> AppFile_DownloadByIdAsync(int appFileId);
        #endregion

        #region Article
        /// <summary>
        /// Omitting the token passes default, which can never be cancelled; passing one lets the
        /// caller abandon a search that is no longer needed.
        /// </summary>
        Task<ApiResult<ArticleSearchResponse>> Article_SearchAsync(ArticleSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BArticleToEdit>> Article_GetForEditAsync(int articleId);
        /// <summary>
        /// Save calls return a nullable int payload, so a successful result may still carry no
        /// number and Data must be null-checked.
        /// </summary>
        Task<ApiResult<int?>> Article_EditAsync(BArticleToEdit article);
        /// <summary>
        /// Returns a nullable DeleteResult rather than the bool given by the address, contact and
        /// observation deletes, so even a successful result needs a null check.
        /// </summary>
        Task<ApiResult<DeleteResult?>> Article_DeleteAsync(int articleId);

        /// <summary>
        /// Link and unlink take an appFileId that already exists and report only a bool, whereas
        /// the AddFile call below takes a local file path and returns a nullable int.
        /// </summary>
        Task<ApiResult<bool>> Article_LinkFileAsync(int articleId, int appFileId);
        Task<ApiResult<bool>> Article_UnlinkFileAsync(int articleId, int appFileId);
        Task<ApiResult<int?>> Article_AddFileAsync(int articleId, string localFilePath);
        #endregion

        #region ArticleFamily
        /// <summary>
        /// Unlike most searches, this takes only a company id, has no cancellation token and
        /// returns a plain enumerable rather than a response object.
        /// </summary>
        Task<ApiResult<IEnumerable<ArticleFamilyToList>>> ArticleFamily_SearchAsync(int companyId);
        Task<ApiResult<BFamilleArticleToEdit>> ArticleFamily_GetForEditAsync(int id);
        Task<ApiResult<int?>> ArticleFamily_EditAsync(BFamilleArticleToEdit family);
        Task<ApiResult<DeleteResult?>> ArticleFamily_DeleteAsync(int id);
        #endregion

        #region Companies
        Task<ApiResult<CompanySearchResponse>> Companies_SearchAsync(CompanySearchRequest searchRequest, CancellationToken cancelToken = default);
        Task<ApiResult<BAppCompanyToEdit>> Company_GetForEditAsync(int companyId);
        Task<ApiResult<int?>> Company_EditAsync(BAppCompanyToEdit company);
        Task<ApiResult<DeleteResult?>> Company_DeleteAsync(int companyId);
        /// <summary>
        /// The EBP configuration is read and saved per company through its own model, separate from
        /// BAppCompanyToEdit.
        /// </summary>
        Task<ApiResult<BAppCompanyEbpConfig>> Company_GetEbpConfigAsync(int companyId);
        Task<ApiResult<int?>> Company_SaveEbpConfigAsync(BAppCompanyEbpConfig config);
        #endregion

        #region Contract
        Task<ApiResult<ContractSearchResponse>> Contract_SearchAsync(ContractSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BContractToEdit>> Contract_GetForEditAsync(int contractId);
        Task<ApiResult<int?>> Contract_EditAsync(BContractToEdit contract);
        Task<ApiResult<DeleteResult?>> Contract_DeleteAsync(int contractId);
        Task<ApiResult<bool>> Contract_LinkFileAsync(int contractId, int appFileId);
        Task<ApiResult<bool>> Contract_UnlinkFileAsync(int contractId, int appFileId);
        /// <summary>
        /// Takes the whole edit model rather than an id, so the caller passes its current values
        /// instead of the key of a stored record.
        /// </summary>
        Task<ApiResult<ContractPrintPreviewResponse>> Contract_PrintPreviewAsync(BContractToEdit contract);
        #endregion

        /// <summary>
        /// Synchronous and void, so no status comes back; it takes content already in memory, such
        /// as the Data from AppFile_DownloadByIdAsync.
        /// </summary>
        void OpenByteArrayAsPdf(string fileName, byte[] data);

        #region Deal (Affaire)
        Task<ApiResult<DealSearchResponse>> Deal_SearchAsync(DealSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BDealToEdit>> Deal_GetForEditAsync(int dealId);
        Task<ApiResult<int?>> Deal_EditAsync(BDealToEdit deal);
        Task<ApiResult<DeleteResult?>> Deal_DeleteAsync(int dealId);
        Task<ApiResult<bool>> Deal_LinkFileAsync(int dealId, int appFileId);
        Task<ApiResult<bool>> Deal_UnlinkFileAsync(int dealId, int appFileId);
        Task<ApiResult<int?>> Deal_AddFileAsync(int dealId, string localFilePath);
        /// <summary>
        /// The radius is a double in kilometres, so fractional values such as 0.5 fit the
        /// signature; matches come back as a list inside ApiResult.
        /// </summary>
        Task<ApiResult<List<DealNearbyResult>>> Deal_GetNearbyAsync(int dealId, double radiusInKm);
        #endregion

        #region DealObservations
        Task<ApiResult<List<DealObservationToList>>> DealObservations_GetByDealIdAsync(int dealId);
        Task<ApiResult<BDealObservationToEdit>> DealObservation_GetForEditAsync(int id);
        Task<ApiResult<int?>> DealObservation_EditAsync(BDealObservationToEdit observation);
        Task<ApiResult<bool>> DealObservation_DeleteAsync(int id);
        #endregion

        #region Devis
        Task<ApiResult<DevisSearchResponse>> Devis_SearchAsync(DevisSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BDevisToEdit>> Devis_GetForEditAsync(int devisId);
        /// <summary>
        /// Keyed by a sale document id instead of a devis id, yet it returns the same edit model as
        /// Devis_GetForEditAsync.
        /// </summary>
        Task<ApiResult<BDevisToEdit>> Devis_GetFromArchiveAsync(int saleDocumentId);
        Task<ApiResult<int?>> Devis_EditAsync(BDevisToEdit devis);
        Task<ApiResult<DeleteResult?>> Devis_DeleteAsync(int devisId);
        /// <summary>
        /// The caller supplies both the new status and its date explicitly, and only a bool comes
        /// back.
        /// </summary>
        Task<ApiResult<bool>> Devis_SetStatutAsync(int devisId, StatutDevis statut, System.DateTime statutDate);
        /// <summary>
        /// Generate takes the full edit model and returns its own response type, distinct from both
        /// the save result and the print preview.
        /// </summary>
        Task<ApiResult<DevisGenerateResponse>> Devis_GenerateAsync(BDevisToEdit devis);
        Task<ApiResult<DevisPrintPreviewResponse>> Devis_PrintPreviewAsync(BDevisToEdit devis);
        #endregion

        #region Entities
        Task<ApiResult<EntitySearchResponse>> Entity_SearchAsync(EntitySearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BEntityToEdit>> Entity_GetForEditAsync(int entityId);
        Task<ApiResult<int?>> Entity_EditAsync(BEntityToEdit entity);
        Task<ApiResult<DeleteResult?>> Entity_DeleteAsync(int entityId);
        Task<ApiResult<bool>> Entity_LinkFileAsync(int entityId, int appFileId);
        Task<ApiResult<bool>> Entity_UnlinkFileAsync(int entityId, int appFileId);
        #endregion

        #region EntityAddresses
        Task<ApiResult<AddressSearchResponse>> Address_SearchAsync(AddressSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BAddressToEdit>> Address_GetForEditAsync(int addressId);
        Task<ApiResult<int?>> Address_EditAsync(BAddressToEdit address);
        Task<ApiResult<bool>> Address_DeleteAsync(int addressId);
        /// <summary>
        /// Works from a free-text query rather than an address id, so it needs no stored address.
        /// </summary>
        Task<ApiResult<GeocodingResult>> Address_GeocodeAsync(string query);
        #endregion

        #region EntityContacts
        Task<ApiResult<ContactSearchResponse>> Contact_SearchAsync(ContactSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BContactToEdit>> Contact_GetForEditAsync(int contactId);
        Task<ApiResult<int?>> Contact_EditAsync(BContactToEdit contact);
        Task<ApiResult<bool>> Contact_DeleteAsync(int contactId);
        #endregion

        #region ExportCompta
        /// <summary>
        /// This is the only search taking a request object that has no cancellation token, so once
        /// started it cannot be abandoned.
        /// </summary>
        Task<ApiResult<ExportComptaSearchResponse>> ExportCompta_SearchAsync(ExportComptaSearchRequest request);
        /// <summary>
        /// Returns a nullable int like the save calls; listing documents and deleting both work
        /// from an int exportId.
        /// </summary>
        Task<ApiResult<int?>> ExportCompta_ExportFacturesAsync(ExportComptaExportFacturesRequest request);
        Task<ApiResult<DeleteResult?>> ExportCompta_DeleteAsync(int exportId);
        Task<ApiResult<List<ExportComptaDocumentToList>>> ExportCompta_GetDocumentsAsync(int exportId);
        #endregion

        #region Facture
        Task<ApiResult<FactureSearchResponse>> Facture_SearchAsync(FactureSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BFactureToEdit>> Facture_GetForEditAsync(int factureId);
        /// <summary>
        /// Like Devis_GetFromArchiveAsync, this is keyed by a sale document id but returns the
        /// ordinary edit model.
        /// </summary>
        Task<ApiResult<BFactureToEdit>> Facture_GetForArchiveAsync(int saleDocumentId);
        Task<ApiResult<int?>> Facture_EditAsync(BFactureToEdit facture);
        Task<ApiResult<DeleteResult?>> Facture_DeleteAsync(int factureId);
        Task<ApiResult<bool>> Facture_LinkFileAsync(int factureId, int appFileId);
        Task<ApiResult<bool>> Facture_UnlinkFileAsync(int factureId, int appFileId);
        Task<ApiResult<FactureGenerateResponse>> Facture_GenerateAsync(BFactureToEdit facture);
        Task<ApiResult<FacturePrintPreviewResponse>> Facture_PrintPreviewAsync(BFactureToEdit facture);
        #endregion

        #region Intervention
        /// <summary>
        /// These intervention, numbering, user and group calls take an optional cancellation token
        /// and lack the Async suffix, yet they still return tasks and must be awaited.
        /// </summary>
        Task<ApiResult<InterventionSearchResponse>> Interventions_Search(InterventionSearchRequest searchRequest, CancellationToken cancelToken = default);
        /// <summary>
        /// Interventions, planning and numbering declare no delete call, unlike most other areas.
        /// </summary>
        Task<ApiResult<BInterventionToEdit>> Intervention_GetForEditAsync(int interventionId);
        Task<ApiResult<int?>> Intervention_EditAsync(BInterventionToEdit intervention);
        #endregion

        #region InterventionsToPlan
        /// <summary>
        /// Planning loads and saves BInterventionToPlan, a different model from
        /// BInterventionToEdit, although both load calls take an interventionId.
        /// </summary>
        Task<ApiResult<BInterventionToPlanSearchResponse>> InterventionsToPlan_Search(InterventionToPlanSearchRequest searchRequest, CancellationToken cancelToken = default);
        Task<ApiResult<BInterventionToPlan>> InterventionToPlan_GetForEditAsync(int interventionId);
        Task<ApiResult<int?>> InterventionToPlan_EditAsync(BInterventionToPlan intervention);
        #endregion

        #region Numbering
        Task<ApiResult<NumberingSearchResponse>> Numbering_Search(NumberingSearchRequest searchRequest, CancellationToken cancelToken = default);
        Task<ApiResult<BAppNumberingToEdit>> Numbering_GetForEdit(int numberingId);
        Task<ApiResult<int?>> Numbering_Edit(BAppNumberingToEdit numbering);
        #endregion

        #region Reglement
        Task<ApiResult<ReglementSearchResponse>> Reglement_SearchAsync(ReglementSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BReglementToEdit>> Reglement_GetForEditAsync(int reglementId);
        Task<ApiResult<int?>> Reglement_EditAsync(BReglementToEdit reglement);
        Task<ApiResult<DeleteResult?>> Reglement_DeleteAsync(int reglementId);
        #endregion

        #region Rib
        /// <summary>
        /// Synchronous and outside ApiResult, so it reports no status; its input type is the list
        /// that Rib_SearchAsync returns.
        /// </summary>
        List<BAppCompanyRIBToEdit> TryMapRibsList(List<AppCompanyRIBToList> ribs);
        /// <summary>
        /// Takes only a company id and no cancellation token, and returns a plain list rather than
        /// a search response.
        /// </summary>
        Task<ApiResult<List<AppCompanyRIBToList>>> Rib_SearchAsync(int companyId);
        Task<ApiResult<BAppCompanyRIBToEdit>> Rib_GetForEditAsync(int id);
        Task<ApiResult<int?>> Rib_EditAsync(BAppCompanyRIBToEdit rib);
        Task<ApiResult<DeleteResult?>> Rib_DeleteAsync(int id);
        #endregion

        #region Relance
        /// <summary>
        /// Relances are listed per facture, and a single one is loaded by the pair of facture id
        /// and relance parameters id rather than by an id of its own.
        /// </summary>
        Task<ApiResult<List<BRelanceToEdit>>> Relance_SearchByFactureAsync(int factureId);
        Task<ApiResult<BRelanceToEdit>> Relance_GetForEditAsync(int factureId, int relanceParametresId);
        Task<ApiResult<int?>> Relance_EditAsync(BRelanceToEdit relance);
        #endregion

        #region RelanceParametres
        /// <summary>
        /// Takes no filter and has no load-for-edit counterpart, so edits start from an item of
        /// this list.
        /// </summary>
        Task<ApiResult<List<BRelanceParametresToEdit>>> RelanceParametres_GetAllAsync();
        Task<ApiResult<int?>> RelanceParametres_EditAsync(BRelanceParametresToEdit parametres);
        Task<ApiResult<DeleteResult?>> RelanceParametres_DeleteAsync(int relanceParametresId);
        #endregion

        #region Reports
        Task<ApiResult<List<BAppCompanyReportToEdit>>> CompanyReports_SearchAsync(CompanyReportSearchRequest request, CancellationToken cancelToken = default);
        /// <summary>
        /// Reports have no single id: load and delete take the company id plus a short report type,
        /// and the save call returns a bool rather than a nullable int.
        /// </summary>
        Task<ApiResult<BAppCompanyReportToEdit>> CompanyReport_GetForEditAsync(int companyId, short reportType);
        Task<ApiResult<bool>> CompanyReport_EditAsync(BAppCompanyReportToEdit report);
        Task<ApiResult<DeleteResult?>> CompanyReport_DeleteAsync(int companyId, short reportType);
        #endregion

        #region Security
        /// <summary>
        /// Returns a bare nullable long instead of ApiResult, so no error message or status code is
        /// available, and callers must handle null themselves.
        /// </summary>
        Task<long?> Security_GetUserRightsAsync(int userId, int companyId);
        #endregion

        #region Users
        Task<ApiResult<UserSearchResponse>> Users_Search(UserSearchRequest searchRequest, CancellationToken cancelToken = default);
        Task<ApiResult<BAppUserToEdit>> User_GetForEdit(int userId);
        Task<ApiResult<int?>> User_Edit(BAppUserToEdit user);
        Task<ApiResult<DeleteResult?>> User_Delete(int userId);
        /// <summary>
        /// The token has no default here, so every caller must pass one (CancellationToken.None if
        /// it cannot cancel); results come back as a bare list with no ApiResult status.
        /// </summary>
        Task<List<BUserLdap>> User_LdapSearchAsync(LdapUsersSearchRequest searchRequest, CancellationToken cancelToken);
        /// <summary>
        /// Only a bare bool comes back, so a failed change carries no message or status code to
        /// show the user.
        /// </summary>
        Task<bool> CurrentUser_UpdatePasswordAsync(string oldPassword, string newPassword, CancellationToken cancelToken = default);
        /// <summary>
        /// The temporary password and the token are both required, and the outcome is again only a
        /// bool.
        /// </summary>
        Task<bool> ResetPasswordForUser(
            int userId,
            string tempPassword,
            CancellationToken cancelToken);
        #endregion

        #region UsersGroup
        Task<ApiResult<UserGroupSearchResponse>> UserGroups_Search(UserGroupSearchRequest searchRequest, CancellationToken cancelToken = default);
        Task<ApiResult<BAppUserGroupToEdit>> UserGroup_GetForEdit(int userGroupId);
        Task<ApiResult<int?>> UserGroup_Edit(BAppUserGroupToEdit userGroup);
        Task<ApiResult<DeleteResult?>> UserGroup_Delete(int userGroupId);
        #endregion

        #region VAT
        Task<ApiResult<VatSearchResponse>> Vat_SearchAsync(VatSearchRequest request, CancellationToken cancelToken = default);
        Task<ApiResult<BVatToEdit>> Vat_GetForEditAsync(int vatId);
        Task<ApiResult<int?>> Vat_EditAsync(BVatToEdit vat);
        Task<ApiResult<DeleteResult?>> Vat_DeleteAsync(int vatId);
        #endregion
    }
}
