/*
 * Holds an editable quote as observable properties. CommunityToolkit generates a public property
 * and change hooks for each field marked with the attribute. Three party slots (contractant,
 * invoicing, delivery) each carry an entity id, a header text, a selected entity and an address
 * id. Change hooks keep the id fields in step with the selected contractant and deal objects.
 * SetEntityInfos fills a slot's header from an address, ToFacture copies the quote into a new
 * invoice, and RefreshCalculs asks each line to recompute itself.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BDevisToEdit : BObjectWithId
{
    #region Enumerations

    /// <summary>
    /// Picks which of the three EntityEntete_ fields SetEntityInfos writes.
    /// </summary>
    public enum EntityInfoType { Contractant, Facture, Livraison }

    #endregion

    #region Properties

    [ObservableProperty]
    private string numeroDevis;

    /// <summary>
    /// Both dates are set when the object is constructed, not when it is saved.
    /// </summary>
    [ObservableProperty]
    private DateTime dateDevis = DateTime.Now;

    /// <summary>
    /// AddMonths clamps to the end of the month, so a quote created on the 31st before a 30-day
    /// month is valid until the 30th.
    /// </summary>
    [ObservableProperty]
    private DateTime? dateValidite = DateTime.Now.AddMonths(1);

    [ObservableProperty]
    private StatutDevis statut;

    [ObservableProperty]
    private DateTime? statutDate;

    [ObservableProperty]
    private int? entityId_Contractant;

    [ObservableProperty]
    private string? entityEntete_Contractant;

    [ObservableProperty]
    private EntityToList? selectedEntity_Contractant;

    [ObservableProperty]
    private int? addressId_Contractant;

    [ObservableProperty]
    private int? entityId_Facture;

    [ObservableProperty]
    private string? entityEntete_Facture;

    [ObservableProperty]
    private EntityToList? selectedEntity_Facture;

    [ObservableProperty]
    private int? addressId_Facture;

    [ObservableProperty]
    private int? entityId_Livraison;

    [ObservableProperty]
    private string entityEntete_Livraison;

    [ObservableProperty]
    private EntityToList? selectedEntity_Livraison;

    [ObservableProperty]
    private int? addressId_Livraison;

    [ObservableProperty]
    private int? userId;

    [ObservableProperty]
    private int? sellerUserId;

    [ObservableProperty]
    private string? objet;

    [ObservableProperty]
    private string? notePublique;

    [ObservableProperty]
    private string? notePrivee;

    [ObservableProperty]
    private string? commentaireProduction;

    [ObservableProperty]
    private int? paymentModeId;

    [ObservableProperty]
    private int? ribId;

    [ObservableProperty]
    private decimal totalHT;

    [ObservableProperty]
    private decimal totalTVA;

    [ObservableProperty]
    private decimal totalTTC;

    [ObservableProperty]
    private decimal totalHT_Options;

    [ObservableProperty]
    private decimal totalTVA_Options;

    [ObservableProperty]
    private decimal totalTTC_Options;

    [ObservableProperty]
    private decimal totalHT_SansOptions;

    [ObservableProperty]
    private decimal totalTVA_SansOptions;

    [ObservableProperty]
    private decimal totalTTC_SansOptions;

    [ObservableProperty]
    private DateTime? dateAlerte;

    [ObservableProperty]
    private short? statutAlerte;

    [ObservableProperty]
    private int? dealId;

    public int CompanyId { get; set; }

    [ObservableProperty]
    private DealToList? selectedDeal;

    public Guid? EbpId { get; set; }

    public int? SourceSaleDocumentId { get; set; }

    [ObservableProperty]
    private int? originalAppFileId;

    /// <summary>
    /// The three collections start empty rather than null, so loops over a new quote run zero
    /// times.
    /// </summary>
    [ObservableProperty]
    private List<BDevisLigneToEdit> lignes = [];  // Par défaut une collection vide

    [ObservableProperty]
    private List<BDevisTvaRecapToEdit> tableTva = [];

    [ObservableProperty]
    private List<AppFileInfoToList> attachments = [];

    #endregion

    #region Partial Methods

    /// <summary>
    /// Copies the chosen entity's Id into EntityId_Contractant; a null selection leaves the
    /// previous id in place.
    /// </summary>
    partial void OnSelectedEntity_ContractantChanged(EntityToList? value)
    {
        if (value != null)
        {
            EntityId_Contractant = value.Id;
        }
    }

    /// <summary>
    /// Clearing DealId also clears SelectedDeal. The resulting null reaches OnSelectedDealChanged,
    /// which ignores null, so the two hooks do not call each other in a loop.
    /// </summary>
    partial void OnDealIdChanged(int? value)
    {
        if (!value.HasValue)
        {
            SelectedDeal = null;
        }
    }

    /// <summary>
    /// Setting a deal writes its Id back to DealId; that non-null value makes OnDealIdChanged do
    /// nothing.
    /// </summary>
    partial void OnSelectedDealChanged(DealToList? value)
    {
        if (value != null)
        {
            DealId = value.Id;
        }
    }

    #endregion

    #region Méthodes

    /// <summary>
    /// An enum value outside the three cases leaves every header unchanged.
    /// </summary>
    public void SetEntityInfos(EntityInfoType entityInfoType, EntityToList entity, BAddressToEdit address)
    {
        switch (entityInfoType)
        {
            case EntityInfoType.Contractant:
                this.EntityEntete_Contractant = GetEntete(entity, address);
                break;
            case EntityInfoType.Facture:
                this.EntityEntete_Facture = GetEntete(entity, address);
                break;
            case EntityInfoType.Livraison:
                this.EntityEntete_Livraison = GetEntete(entity, address);
                break;
        }
    }

    /// <summary>
    /// The header is built from the address alone: its DisplayedAddress followed by a line break,
    /// or an empty string when the address is null or its text is blank.
    /// </summary>
    private static string GetEntete(EntityToList entity, BAddressToEdit address)
    {
        var result = String.Empty;
        if (address != null && !String.IsNullOrWhiteSpace(address.DisplayedAddress))
        {
            result += address.DisplayedAddress + Environment.NewLine;
        }
        return result;
    }

    public BFactureToEdit ToFacture()
    {
        // The invoice gets no id or number, is dated today and falls due 30 days later. Its party
        // is the invoicing entity if EntityId_Facture is set, otherwise the contractant. The
        // header is chosen by which id is set, not by which header is filled, so a set invoicing
        // id with a null header yields null.
        var facture = new BFactureToEdit
        {
            Id = null,
            CompanyId = this.CompanyId,
            EbpId = null,
            NumeroDocument = null,
            DateDocument = DateTime.Today,
            DateEcheance = DateTime.Today.AddDays(30),
            EntityId = this.EntityId_Facture ?? this.EntityId_Contractant,
            EntityEntete = this.EntityId_Facture != null ? this.EntityEntete_Facture : (this.EntityId_Contractant != null ? this.EntityEntete_Contractant : null),
            SelectedEntity = this.SelectedEntity_Facture ?? this.SelectedEntity_Contractant,
            DealId = this.DealId,
            SelectedDeal = this.SelectedDeal,
            Objet = this.Objet,
            CommentaireGlobal = this.NotePublique,
            SourceSaleDocumentId = null
        };

        // A fresh list is assigned before adding, so each converted line goes into a list owned
        // only by this invoice.
        facture.Lignes = [];
        foreach (var ligne in this.Lignes)
        {
            facture.Lignes.Add(ligne.ToFactureLigne());
        }

        return facture;
    }

    /// <summary>
    /// Only the lines are recomputed here; the quote-level totals are not assigned in this method.
    /// </summary>
    public void RefreshCalculs()
    {
        if (this.Lignes != null)
        {
            foreach (var ligne in this.Lignes)
            {
                ligne.RefreshLineCalculs();
            }
        }
    }

    #endregion
}
