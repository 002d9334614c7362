using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Tools;
using System;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BDevisLigneToEdit : ObservableObject
    {
        [ObservableProperty]
        private int lineIndex;
        [ObservableProperty]
        private int lineLevel;
        [ObservableProperty]
        private string lineLevelText;

        [ObservableProperty]
        private string code;
        [ObservableProperty]
        private string descom;
        [ObservableProperty]
        private string descomClear;


        [ObservableProperty]
        private decimal? quantite;

        [ObservableProperty]
        private string unite = "";

        [ObservableProperty]
        private ArticleToList? selectedArticle;

        [ObservableProperty]
        private decimal? prixUnitaireHT;

        [ObservableProperty]
        private decimal? tauxRemise;

        [ObservableProperty]
        private decimal? remiseMontant;

        [ObservableProperty]
        private decimal montantHT;

        [ObservableProperty]
        private decimal montantTVA;

        [ObservableProperty]
        private decimal montantTTC;

        [ObservableProperty]
        private int? vatRateId;

        /// <summary>
        /// 0.2 means 20 %. The rate is stored as a fraction, not a percentage.
        /// </summary>
        [ObservableProperty]
        private decimal? tauxTva = (decimal)0.2;

        [ObservableProperty]
        private bool isOptional;   // ligne optionnelle
        [ObservableProperty]
        private bool isOptionalSelected;   // case à cocher
        [ObservableProperty]
        private bool isIncludedInTotal = true;    // utilisé par SubTotal & calculs

        public int? Id { get; set; } // Id de la ligne (si existant, en cas de modification de devis)
        public int? DevisId { get; set; } // Id du devis (si existant, en cas de modification de devis)
        [ObservableProperty]
        private bool isIncludedInOption;
        [ObservableProperty]
        private bool hasSubTotal;

        public int? ArticleId { get; set; }

        // Flags typage lecture seule
        [ObservableProperty]
        private bool isTitle;  // Niveau 1/2/3, pas de montants
        [ObservableProperty]
        private bool isLineLevelTextOverridden;   // utilisateur a modifié le texte

        [ObservableProperty]
        private int nbLineBreakBefore;// on affiche NbLineBeforeBreak sauts de lignes vides avant d'imprimer la première ligne.
        [ObservableProperty]
        private int nbLineBreakAfter; // on affiche NbLineAfterBreak sauts de lignes vides après la dernière ligne à imprimer.

        public bool IsComment
        {
            get
            {
                if (IsTitle)
                    return false;

                // A non-title line with both quantity and price null or zero is a comment. For
                // example, quantity 0 and price null gives a comment, while quantity 2 and price
                // null does not.
                if (
                        (Quantite == null ||
                        Quantite == 0) &&
                        (PrixUnitaireHT == null ||
                        PrixUnitaireHT == 0)
                    )
                {
                    return true;
                }
                else
                    return false;
            }
        }
        public bool HasRemise
        {
            get {
                if(RemiseMontant == null)
                    return false;
                else
                    return RemiseMontant > 0;
            }
        }

        // 🔥 LOGIQUE CENTRALE
        private void UpdateInclusionFlags()
        {
            // A non-optional line always counts in totals, and an optional line counts only while
            // it is selected. For example, IsOptional true with IsOptionalSelected false gives
            // false.
            IsIncludedInTotal =
                !IsOptional || IsOptionalSelected;
        }

        /// <summary>
        /// Amounts are computed when at least one of quantity or unit price is set, since a costing
        /// line may carry only one. Titles, and lines with neither value, reset the discount to
        /// null and all amounts to 0.
        /// </summary>
        public void RefreshLineCalculs()
        {
            //Si c'est un titre, on stoppe le calcul et on retourn à zéro.
            if (!IsTitle && (Quantite is not null || PrixUnitaireHT is not null))  // en chifrage on renseigne quantité OU prix pas forcément les deux en même temps.
            {
                // on met à jour s'il a changé
                DocumentLineCalculsResult? result = DocumentsCalculs.GetDocumentLineCalculs(
                    prixUnitaire: PrixUnitaireHT,    // Prix unitaire HT
                    prixUnitaireForce: null,    // Prix unitaire forcé
                    quante: Quantite,         // Quantité
                    montantRemise: RemiseMontant, // Remise en valeur fixe HT
                    tauxTva: TauxTva               // Taux de TVA
                );

                if (result is not null)
                {
                    // Writing the discount back re-enters this method through
                    // OnRemiseMontantChanged and OnTauxRemiseChanged. The generated setters only
                    // raise a change when the value differs, so the re-entry stops once the result
                    // is stable.
                    RemiseMontant = result.RemiseHTMontant;
                    // The discount is driven by the fixed amount, and the rate shown here is the
                    // one the calculation derives from it.
                    TauxRemise = result.RemiseHTPrct;
                    // HasRemise and IsComment are computed properties with no backing field, so
                    // they must be re-announced by hand after every recalculation.
                    OnPropertyChanged(nameof(HasRemise));

                    MontantHT = result.TotalHT;
                    MontantTVA = result.TotalTVA;
                    MontantTTC = result.TotalTTC;

                    OnPropertyChanged(nameof(IsComment));
                }
                else
                {
                    RemiseMontant = null;
                    TauxRemise = null;
                    MontantHT = 0;
                    MontantTVA = 0;
                    MontantTTC = 0;
                    OnPropertyChanged(nameof(HasRemise));
                    OnPropertyChanged(nameof(IsComment));
                }
            }
            else
            {
                RemiseMontant = null;
                TauxRemise = null;
                MontantHT = 0;
                MontantTVA = 0;
                MontantTTC = 0;
                OnPropertyChanged(nameof(HasRemise));
                OnPropertyChanged(nameof(IsComment));
            }
        }
        partial void OnQuantiteChanged(decimal? value) => RefreshLineCalculs();

        partial void OnSelectedArticleChanged(ArticleToList? value)
        {
            // Clearing the article keeps the code, text, unit and price already on the line.
            if (value is null) return;

            // ✅ PAS de remplacement brut
            ArticleId = value.Id;
            Code = value.EbpId;
            DescomClear = value.DescomClear ?? value.Caption;
            // Falls back to "U" when the article has no unit.
            Unite = value.UnitId ?? "U";
            // A missing sale price becomes 0 rather than null, so the line still goes through the
            // calculation.
            PrixUnitaireHT = value.SalePriceHt ?? 0;
            RefreshLineCalculs();
        }

        partial void OnPrixUnitaireHTChanged(decimal? value) => RefreshLineCalculs();
        partial void OnTauxRemiseChanged(decimal? value)
        {
            // A rate typed on the line sets the discount amount; the rate the calculation writes
            // back from the amount leaves the amount as it is.
            var avecRemise = DocumentsCalculs.GetDocumentLineCalculs(PrixUnitaireHT, null, Quantite, RemiseMontant, TauxTva);
            if (avecRemise is not null && value != avecRemise.RemiseHTPrct)
                RemiseMontant = Math.Round(avecRemise.TotalHTAvantRemise * (value ?? 0m) / 100m, 2, MidpointRounding.AwayFromZero);
            RefreshLineCalculs();
        }
        partial void OnRemiseMontantChanged(decimal? value) => RefreshLineCalculs();
        partial void OnTauxTvaChanged(decimal? value) => RefreshLineCalculs();

        partial void OnIsOptionalChanged(bool value)
        {
            UpdateInclusionFlags();
        }

        partial void OnIsOptionalSelectedChanged(bool value)
        {
            UpdateInclusionFlags();
        }

        partial void OnIsTitleChanged(bool value)
        {
            // Quand le flag change → forcer recalcul du type ; un titre perd ses montants.
            RefreshLineCalculs();
        }

        public BFactureLigneToEdit ToFactureLigne()
        {
            // Id and FactureId are left null so the copy is a new invoice line. LineIndex fills
            // both NumeroLigne and LineIndex.
            return new BFactureLigneToEdit
            {
                Id = null,
                FactureId = null,
                ArticleId = ArticleId,
                SelectedArticle = SelectedArticle,
                Descom = Descom,
                DescomClear = DescomClear,
                NumeroLigne = LineIndex,
                Quantite = Quantite,
                Unite = Unite,
                TauxRemise = TauxRemise,
                RemiseMontant = RemiseMontant,
                PrixUnitaireHT = PrixUnitaireHT,
                MontantHT = MontantHT,
                TauxTva = TauxTva,
                MontantTVA = MontantTVA,
                MontantTTC = MontantTTC,
                LineIndex = LineIndex,
                LineLevel = LineLevel,
                LineLevelText = LineLevelText,
                IsOptional = IsOptional,
                IsOptionalSelected = IsOptionalSelected,
                HasSubTotal = HasSubTotal,
                IsTitle = IsTitle,
                IsLineLevelTextOverridden = IsLineLevelTextOverridden,
            };
        }
    }
}
