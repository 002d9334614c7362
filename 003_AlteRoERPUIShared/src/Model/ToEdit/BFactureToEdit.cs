using System;
using System.Collections.Generic;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BFactureToEdit : BObjectWithId
{
    /// <summary>Numéro de facture (séquentiel, immutable sur facture émise).</summary>
    [ObservableProperty] private string numeroDocument;
    /// <summary>Code ISO 4217 (EUR, USD, GBP…).</summary>
    [ObservableProperty] private string devise = "EUR";
    /// <summary>Type AIFE : 2=Facture, 3=Avoir, 4=Situation, 9=Auto-facture, etc.</summary>
    [ObservableProperty] private short documentType = 2;
    /// <summary>True pour un acompte inclus dans une facture complète.</summary>
    [ObservableProperty] private bool isDownPayment;
    /// <summary>Date d'émission de la facture.</summary>
    [ObservableProperty] private DateTime? dateDocument;
    /// <summary>Date limite de paiement convenue.</summary>
    [ObservableProperty] private DateTime? dateEcheance;
    /// <summary>
    /// Clearing the id also clears the selection, while a non-null selection writes its id back.
    /// The two handlers stop each other from looping because each acts only on one side of null.
    /// </summary>
    [ObservableProperty] private int? entityId; partial void OnEntityIdChanged(int? value) { if (!value.HasValue) { SelectedEntity = null; } }
    [ObservableProperty] private string entityEntete;
    /// <summary>Entité sélectionnée depuis l'autocomplete.</summary>
    [ObservableProperty] private EntityToList selectedEntity; partial void OnSelectedEntityChanged(EntityToList value) { if (value != null) { EntityId = value.Id; } }
    [ObservableProperty] private string codeTypeFacture = "380";
    [ObservableProperty] private int? contractId; partial void OnContractIdChanged(int? value) { if (!value.HasValue) { SelectedContract = null; } }
    /// <summary>
    /// Picking a contract also overwrites ReferenceContrat with its caption, so a typed reference
    /// is lost on reselection. Setting ContractId back to null clears the selection, but
    /// ReferenceContrat keeps the old caption.
    /// </summary>
    [ObservableProperty] private ContractToList selectedContract; partial void OnSelectedContractChanged(ContractToList value) { if (value != null) { ContractId = value.Id; ReferenceContrat = value.Caption; } }
    [ObservableProperty] private int? dealId; partial void OnDealIdChanged(int? value) { if (!value.HasValue) { SelectedDeal = null; } }
    /// <summary>
    /// Same rule as the contract: a chosen deal copies its caption into ReferenceProjet, and
    /// clearing DealId drops the selection but not the text.
    /// </summary>
    [ObservableProperty] private DealToList selectedDeal; partial void OnSelectedDealChanged(DealToList value) { if (value != null) { DealId = value.Id; ReferenceProjet = value.Caption; } }
    [ObservableProperty] private string referenceCommande;
    [ObservableProperty] private string referenceContrat;
    [ObservableProperty] private string numeroBonLivraison;
    [ObservableProperty] private string referenceProjet;
    [ObservableProperty] private string objet;
    [ObservableProperty] private string commentaireGlobal;
    [ObservableProperty] private string iban;
    [ObservableProperty] private string bic;
    [ObservableProperty] private string nomBanque;
    [ObservableProperty] private string modePaiement = "30";
    [ObservableProperty] private string conditionsReglement;
    /// <summary>
    /// New invoices start as draft; null is still allowed by the nullable type.
    /// </summary>
    [ObservableProperty] private StatutFacture? statut = StatutFacture.EnAttente;
    [ObservableProperty] private decimal montantDejaPaye;
    [ObservableProperty] private string escompteSiPaiementAnticipe;
    [ObservableProperty] private string penalitesRetard;
    [ObservableProperty] private string indemniteRecouvrement;

    /// <summary>
    /// HasGlobaleRemise is false for null, zero or negative amounts, so a negative discount never
    /// shows as applied.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasGlobaleRemise))]
    private decimal? remiseGlobaleMontant;

    /// <summary>True si une remise document globale est appliquée.</summary>
    public bool HasGlobaleRemise => RemiseGlobaleMontant.HasValue && RemiseGlobaleMontant.Value > 0;

    /// <summary>Total HT avant remise document globale (calculé).</summary>
    [ObservableProperty] private decimal totalHTAvantRemise;
    /// <summary>% de la remise globale (calculé).</summary>
    [ObservableProperty] private decimal? remiseGlobalePrct;

    /// <summary>Total HT après remise globale (calculé).</summary>
    [ObservableProperty] private decimal totalHT;
    /// <summary>Total TVA brut (somme des TVA ligne — JAMAIS recalculée sur base remisée).</summary>
    [ObservableProperty] private decimal totalTVA;
    /// <summary>Total TTC = TotalHT + TotalTVA.</summary>
    [ObservableProperty] private decimal totalTTC;
    /// <summary>Net à payer après déduction des paiements.</summary>
    [ObservableProperty] private decimal netAPayer;
    [ObservableProperty] private int? exportId;
    /// <summary>Lignes de facture.</summary>
    [ObservableProperty] private List<BFactureLigneToEdit> lignes = new();
    /// <summary>Récapitulatif TVA par taux.</summary>
    [ObservableProperty] private List<BFactureTvaRecapToEdit> tableTva = new();
    /// <summary>Pièces jointes de la facture.</summary>
    [ObservableProperty] private List<AppFileInfoToList> attachments = new();

    /// <summary>Identifiant de la société.</summary>
    public int CompanyId { get; set; }
    /// <summary>UUID de rapprochement dans EBP Pro Compta (null tant qu'export absent).</summary>
    public Guid? EbpId { get; set; }

    /// <summary>
    /// Set only when this invoice is created from another sale document; null otherwise.
    /// </summary>
    public int? SourceSaleDocumentId { get; set; }

    /// <summary>Force la maj de la flag HasGlobaleRemise côté AXAML.</summary>
    public void RefreshCalculs()
    {
        // HasGlobaleRemise is computed, so loading values by other means than the setter needs
        // this explicit notification.
        OnPropertyChanged(nameof(HasGlobaleRemise));
        // Lignes can be assigned null through the generated setter, so an empty or missing list
        // simply refreshes nothing.
        if (Lignes is not null)
        {
            foreach (BFactureLigneToEdit L in Lignes)
            {
                // Lines refresh only their own figures here. Invoice totals such as TotalHT or
                // TotalTVA are not recomputed by this method.
                L.RefreshLineCalculs();
            }
        }
    }
}
