/*
 * Holds, as string constants, the controller and action route names used across the shared ERP
 * code, grouped by controller. Controller values end in "controller". Most action values are the
 * constant's name in lowercase without its underscore. The class derives from Routes, so it can be
 * passed wherever that base type is expected.
 */
namespace AlteRo.ERP.Shared;

using Accecia.Framework.Net.Core;

/// <summary>
/// These are const fields, so the C# compiler copies each value into every assembly that reads it.
/// After changing a value, rebuild every project that uses it, or older binaries will keep the old
/// string.
/// </summary>
public class ERPRoutes : Routes
{
    /// <summary>
    /// The settings group breaks the area-prefix pattern: the EBP config and print values have no
    /// area prefix. User_LdapUsersSearch is the only value in the class that contains a slash, so
    /// it is the only one made of two path segments.
    /// </summary>
    public const string SettingsController = "settingscontroller";
    public const string User_LdapUsersSearch = "user/ldapuserssearch";
    public const string AppCompany_SaveConfigEbp = "saveebpconfig";
    public const string AppCompany_GetConfigEbp = "getebpconfig";

    public const string Company_GetForPrint = "getforprint";

    /// <summary>
    /// Each controller constant is followed by the action constants listed under it; the Entity,
    /// Address and Contact actions all sit under this one controller constant.
    /// </summary>
    public const string EntitiesController = "entitiescontroller";

    // Entity 
    public const string Entity_Search = "entitysearch";
    /// <summary>
    /// The value is the area and the action joined in lowercase with no separator, e.g.
    /// Entity_GetForEdit gives "entitygetforedit". Every value in this class is distinct; keep new
    /// ones distinct, since two constants with the same text could not be told apart as routes.
    /// </summary>
    public const string Entity_GetForEdit = "entitygetforedit";
    public const string Entity_Edit = "entityedit";
    public const string Entity_Delete = "entitydelete";
    /// <summary>
    /// LinkFile and UnlinkFile pairs recur for Entity, Article, Deal, Contract, SaleDocument,
    /// PurchaseDocument, Facture and Devis, always with the same lowercase pattern.
    /// </summary>
    public const string Entity_LinkFile = "entitylinkfile";
    public const string Entity_UnlinkFile = "entityunlinkfile";

    // Address 
    public const string Address_Search = "addresssearch";
    public const string Address_GetForEdit = "addressgetforedit";
    public const string Address_Edit = "addressedit";
    public const string Address_Delete = "addressdelete";
    /// <summary>
    /// Address_Geocode is the only action in the Address group beyond the search, load, save and
    /// delete set.
    /// </summary>
    public const string Address_Geocode = "addressgeocode";

    // Contact 
    public const string Contact_Search = "contactsearch";
    public const string Contact_GetForEdit = "contactgetforedit";
    public const string Contact_Edit = "contactedit";
    public const string Contact_Delete = "contactdelete";

    public const string VatController = "vatcontroller";

    // Vat 
    public const string Vat_Search = "vatsearch";
    public const string Vat_GetForEdit = "vatgetforedit";
    public const string Vat_Edit = "vatedit";
    public const string Vat_Delete = "vatdelete";

    public const string ArticleController = "articlecontroller";

    // Article
    public const string Article_Search = "articlesearch";
    public const string Article_GetForEdit = "articlegetforedit";
    public const string Article_Edit = "articleedit";
    public const string Article_Delete = "articledelete";
    public const string Article_LinkFile = "articlelinkfile";
    public const string Article_UnlinkFile = "articleunlinkfile";

    // Article Family
    public const string ArticleFamily_Search = "articlefamilysearch";
    public const string ArticleFamily_GetForEdit = "articlefamilygetforedit";
    public const string ArticleFamily_Edit = "articlefamilyedit";
    public const string ArticleFamily_Delete = "articlefamilydelete";

    public const string DealController = "dealcontroller";

    // Deal 
    public const string Deal_Search = "dealsearch";
    public const string Deal_GetForEdit = "dealgetforedit";
    public const string Deal_Edit = "dealedit";
    public const string Deal_Delete = "dealdelete";
    public const string Deal_LinkFile = "deallinkfile"; 
    public const string Deal_UnlinkFile = "dealunlinkfile";
    /// <summary>
    /// Deal_GetNearby follows the same lowercase pattern as the other Deal actions:
    /// "dealgetnearby".
    /// </summary>
    public const string Deal_GetNearby = "dealgetnearby";

    /// <summary>
    /// The observation constants use two prefixes: the plural DealObservations for the lookup by
    /// deal id, and the singular DealObservation for the load, save and delete actions.
    /// </summary>
    public const string DealObservations_GetByDealId = "dealobservationsgetbydealid";
    public const string DealObservation_GetForEdit = "dealobservationgetforedit";
    public const string DealObservation_Edit = "dealobservationedit";
    public const string DealObservation_Delete = "dealobservationdelete";

    public const string InterventionController = "interventioncontroller";
    // Interventions
    public const string Interventions_Search = "interventionssearch";
    public const string Intervention_GetForEdit = "interventiongetforedit";
    public const string Intervention_Edit = "interventionedit";

    public const string InterventionsToPlan_Search = "interventionstoplansearch";
    public const string InterventionToPlan_GetForEdit = "interventiontoplangetforedit";
    public const string InterventionToPlan_Edit = "interventiontoplanedit";

    public const string ContractController = "contractcontroller";
    // Contract 
    public const string Contract_Search = "contractsearch";
    public const string Contract_GetForEdit = "contractgetforedit";
    public const string Contract_Edit = "contractedit";
    public const string Contract_Delete = "contractdelete";
    public const string Contract_LinkFile = "contractlinkfile";
    public const string Contract_UnlinkFile = "contractunlinkfile";
    public const string Contract_PrintPreview = "contractprintpreview";
        
    public const string SaleDocumentController = "saledocumentcontroller";
    // SaleDocument
    public const string SaleDocument_Search = "saledocumentsearch";
    /// <summary>
    /// SaleDocument has GetArchive in place of the GetForEdit and Edit pair that PurchaseDocument
    /// has.
    /// </summary>
    public const string SaleDocument_GetArchive = "saledocumentgetarchive";
    public const string SaleDocument_Delete = "saledocumentdelete";
    public const string SaleDocument_LinkFile = "saledocumentlinkfile";
    public const string SaleDocument_UnlinkFile = "saledocumentunlinkfile";

    public const string PurchaseDocumentController = "purchasedocumentcontroller";
    // PurchaseDocument 
    public const string PurchaseDocument_Search = "purchasedocumentsearch";
    public const string PurchaseDocument_GetForEdit = "purchasedocumentgetforedit";
    public const string PurchaseDocument_Edit = "purchasedocumentedit";
    public const string PurchaseDocument_Delete = "purchasedocumentdelete";
    public const string PurchaseDocument_LinkFile = "purchasedocumentlinkfile";
    public const string PurchaseDocument_UnlinkFile = "purchasedocumentunlinkfile";

    public const string FactureController = "facturecontroller";

    // Facture 
    public const string Facture_Search = "facturesearch";
    public const string Facture_GetForEdit = "facturegetforedit";
    /// <summary>
    /// Facture has both GetForEdit and GetForArchive values; Devis repeats the same pair further
    /// down.
    /// </summary>
    public const string Facture_GetForArchive = "facturegetforarchive";
    public const string Facture_Edit = "factureedit";
    public const string Facture_Delete = "facturedelete";
    public const string Facture_LinkFile = "facturelinkfile";
    public const string Facture_UnlinkFile = "factureunlinkfile";

    /// <summary>
    /// Generate and PrintPreview stand apart from the search, edit and delete set. Devis has both
    /// of them, while Contract has only PrintPreview.
    /// </summary>
    public const string Facture_Generate = "facturegenerate";
    public const string Facture_PrintPreview = "factureprintpreview";

    public const string ReglementController = "reglementcontroller";
    // Reglement
    public const string Reglement_Search = "reglementsearch";
    public const string Reglement_GetForEdit = "reglementgetforedit";
    public const string Reglement_Edit = "reglementedit";
    public const string Reglement_Delete = "reglementdelete";

    public const string RelanceController = "relancecontroller";

    // Relance 
    public const string Relance_SearchByFacture = "relancesearchbyfacture";
    public const string Relance_GetForEdit = "relancegetforedit";
    public const string Relance_Edit = "relanceedit";

    // RelanceParametres 
    public const string RelanceParametres_GetAll = "relanceparametresgetall";
    public const string RelanceParametres_Edit = "relanceparametresedit";
    public const string RelanceParametres_Delete = "relanceparametresdelete";

    public const string ExportComptaController = "exportcomptacontroller";

    // ExportCompta 
    public const string ExportCompta_Search = "exportcomptasearch";
    public const string ExportCompta_ExportFactures = "exportcomptaexportfactures";
    public const string ExportCompta_Delete = "exportcomptadelete";
    public const string ExportCompta_GetDocuments = "exportcomptagetdocuments";

    // File
    public const string FileController = "filecontroller";
    public const string AppFile_Download = "appfiledownload";
    public const string AppFile_Save = "appfilesave";

    public const string RibController = "ribcontroller";
    // Rib 
    public const string Rib_Search = "ribsearch";
    public const string Rib_GetForEdit = "ribgetforedit";
    public const string Rib_Edit = "ribedit";
    public const string Rib_Delete = "ribdelete";

    public const string SyncController = "synccontroller";

    public const string DevisController = "deviscontroller";

    // Devis 
    public const string Devis_Search = "devissearch";
    public const string Devis_GetForEdit = "devisgetforedit"; 
    public const string Devis_GetForArchive = "devisgetforarchive";
    public const string Devis_Edit = "devisedit";
    public const string Devis_Delete = "devisdelete";
    public const string Devis_LinkFile = "devislinkfile";
    public const string Devis_UnlinkFile = "devisunlinkfile";
    
    public const string Devis_Generate = "devisgenerate";
    public const string Devis_PrintPreview = "devisprintpreview";
    /// <summary>
    /// Devis_SetStatut is the only action constant in the class that names a status change.
    /// </summary>
    public const string Devis_SetStatut = "devissetstatut";


}
