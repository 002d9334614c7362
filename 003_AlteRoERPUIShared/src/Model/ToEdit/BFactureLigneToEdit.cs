using System;
using System.Collections.Generic;
using AlteRo.ERP.Shared.Model;

using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Tools;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BFactureLigneToEdit : ObservableObject
    {
        public int? Id { get; set; }
        public int? FactureId { get; set; }
        public int? ArticleId { set; get; }

        [ObservableProperty]
        string descom;

        [ObservableProperty]
        string descomClear;

        [ObservableProperty]
        ArticleToList selectedArticle;

        /// <summary>
        /// Numéro de la ligne dans le document
        /// 
        /// </summary>
        [ObservableProperty]
        int numeroLigne;

        [ObservableProperty]
        decimal? quantite;

        [ObservableProperty]
        string unite = string.Empty;

        [ObservableProperty]
        decimal? tauxRemise;

        /// <summary>
        /// Montant de la remise 
        /// </summary>
        [ObservableProperty]
        decimal? remiseMontant;


        [ObservableProperty]
        decimal? prixUnitaireHT;

        /// <summary>
        /// Montant HT après remise
        /// </summary>
        [ObservableProperty]
        decimal montantHT;

        /// <summary>
        /// New lines start with a 20% VAT rate, written as a fraction (0.2), not as 20.
        /// </summary>
        [ObservableProperty]
        decimal? tauxTva = 0.2m;

        [ObservableProperty]
        decimal montantTVA;

        [ObservableProperty]
        decimal montantTTC;

        /// <summary>
        /// Index de la ligne dans la collection
        /// permet de retrouver plus simplement la ligne dans la collection
        /// (le document peut contenir des menus (+ bretelles) et il faut alors tenir compte des décalages d'index à cause des lignes de menus)
        /// </summary>
        [ObservableProperty]
        int lineIndex;

        /// <summary>
        /// Nombre d'espace à inserer avant le "Descom"
        /// </summary>
        [ObservableProperty]
        int lineLevel;

        /// <summary>
        /// Il n'y a pas de lignes de menu rattachées à un document, 
        /// le niveau de la ligne est réèvalué avant l'enregistrement sur le serveur
        /// </summary>
        [ObservableProperty]
        string lineLevelText;

        [ObservableProperty]
        bool isOptional;

        [ObservableProperty]
        bool isOptionalSelected;

        [ObservableProperty]
        bool hasSubTotal;

        [ObservableProperty]
        bool isTitle;

        public bool HasRemise => RemiseMontant.HasValue && TauxRemise.HasValue;

        /// <summary>
        /// IsComment and HasRemise are computed, not stored. Any change to their inputs must raise
        /// their notifications by hand, as this method and OnIsTitleChanged do.
        /// </summary>
        public bool IsComment => !IsTitle && (Quantite == 0 || Quantite == null) && (PrixUnitaireHT == 0 || PrixUnitaireHT == null);

        /// <summary>
        /// Indique si le texte du LineLevelText a été modifié
        /// </summary>
        [ObservableProperty]
        bool isLineLevelTextOverridden;
        /// <summary>
        /// Selecting null keeps the previous article data unchanged.
        /// </summary>
        partial void OnSelectedArticleChanged(ArticleToList value)
        {
            if (value != null)
            {
                ArticleId = value.Id;
                Unite = value.UnitId ?? "";
                // An article without a sale price sets the price to 0 rather than null. With a
                // null quantity, the line is still calculated and not cleared.
                PrixUnitaireHT = value.SalePriceHt.GetValueOrDefault();
                DescomClear = value.DescomClear;
                RefreshLineCalculs();
            }
        }

        partial void OnQuantiteChanged(decimal? value)
        {
            RefreshLineCalculs();
        }

        partial void OnTauxRemiseChanged(decimal? value)
        {
            // A rate typed on the line sets the discount amount; the rate the calculation writes
            // back from the amount leaves the amount as it is.
            var avecRemise = DocumentsCalculs.GetDocumentLineCalculs(PrixUnitaireHT, null, Quantite, RemiseMontant, TauxTva);
            if (avecRemise is not null && value != avecRemise.RemiseHTPrct)
                RemiseMontant = Math.Round(avecRemise.TotalHTAvantRemise * (value ?? 0m) / 100m, 2, MidpointRounding.AwayFromZero);
            RefreshLineCalculs();
        }

        partial void OnRemiseMontantChanged(decimal? value)
        {
            RefreshLineCalculs();
        }

        partial void OnPrixUnitaireHTChanged(decimal? value)
        {
            RefreshLineCalculs();
        }

        partial void OnTauxTvaChanged(decimal? value)
        {
            RefreshLineCalculs();
        }

        /// <summary>
        /// Turning a line into a title clears its discount and amounts, and changes IsComment even
        /// when no amount changes.
        /// </summary>
        partial void OnIsTitleChanged(bool value)
        {
            RefreshLineCalculs();
        }


        public void RefreshLineCalculs()
        {

            // A title line, or a line with neither quantity nor unit price, carries no amounts.
            // Its discount is cleared and its totals are zeroed.
            if (IsTitle || (Quantite == null && PrixUnitaireHT == null))
            {
                RemiseMontant = null;
                TauxRemise = null;
                MontantHT = 0;
                MontantTVA = 0;
                MontantTTC = 0;
                OnPropertyChanged(nameof(HasRemise));
                OnPropertyChanged(nameof(IsComment));
                return;
            }
            else
            {

                // Only the discount amount is passed, never the rate. The returned rate is then
                // written back into TauxRemise; a rate typed by the user has already set the
                // amount in OnTauxRemiseChanged.
                var lineMontants = DocumentsCalculs.GetDocumentLineCalculs(PrixUnitaireHT, null, Quantite, RemiseMontant, TauxTva);

                // A null result is handled like a line without amounts, so nothing from a previous
                // calculation is left in place.
                if (lineMontants == null)
                {
                    RemiseMontant = null;
                    TauxRemise = null;
                    MontantHT = 0;
                    MontantTVA = 0;
                    MontantTTC = 0;
                    OnPropertyChanged(nameof(HasRemise));
                    OnPropertyChanged(nameof(IsComment));
                    return;
                }

                // Setting RemiseMontant or TauxRemise here fires their change handlers, which call
                // this method again. The toolkit only raises a change when the value differs, so
                // the re-entry stops once the computed values stay the same.
                RemiseMontant = lineMontants.RemiseHTMontant;
                TauxRemise = lineMontants.RemiseHTPrct;
                OnPropertyChanged(nameof(HasRemise));

                MontantHT = lineMontants.TotalHT;
                MontantTVA = lineMontants.TotalTVA;
                MontantTTC = lineMontants.TotalTTC;
                OnPropertyChanged(nameof(IsComment));
            }


        }

    }
}
