using Accecia.Framework.Net.UI.Core.Helpers;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.Input;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
    {
        #region Initialization

        /// <summary>
        /// This method initializes all data for the UI.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            // Enum values are cast to short so the list keys match the short status field it binds
            // to.
            PeriodeValues = new ObservableCollection<Tuple<short, string>>(EnumHelper.GetEnumFromEnum(typeof(StatutDevis))
                .Cast<Tuple<StatutDevis, string>>()
                .Select(t => new Tuple<short, string>((short)t.Item1, t.Item2))
            );

            // Payment methods are keyed by int instead, so each list's key type follows its own
            // enum cast.
            PaymentMethodTypeValues = new ObservableCollection<Tuple<int, string>>(EnumHelper.GetEnumFromEnum(typeof(PaymentMethod))
                .Cast<Tuple<PaymentMethod, string>>()
                .Select(t => new Tuple<int, string>((int)t.Item1, t.Item2))
            );

            // The value lists are filled before the base initialization, so they exist by the time
            // it runs.
            await base.InitializeAsync();
        }

        #endregion // Initialization

        #region Recherche (Déplacé de DevisPageViewModel)

        /// <summary>
        /// Permet au contrôle AutoComplete de rechercher dynamiquement les entités.
        /// </summary>
        private async Task<IEnumerable> SearchEntityAsync(string filter)
        {
            // With no item loaded, company 0 is sent; a null response or missing data yields an
            // empty list rather than null for the AutoComplete.
            var response = await _service.Entity_SearchAsync(new EntitySearchRequest() { CompanyId = ItemToEdit?.CompanyId ?? 0, SearchTerm = filter });
            return response?.Data?.Items ?? Enumerable.Empty<EntityToList>();
        }

        /// <summary>
        /// Permet au contrôle AutoComplete de rechercher dynamiquement les articles.
        /// </summary>
        private async Task<IEnumerable> SearchArticleAsync(string filter)
        {
            var response = await _service.Article_SearchAsync(new ArticleSearchRequest() { CompanyId = ItemToEdit?.CompanyId ?? 0, SearchTerm = filter });
            return response?.Data?.Items ?? Enumerable.Empty<ArticleToList>();
        }

        /// <summary>
        /// Permet de rechercher dynamiquement les devis (deals) filtrés par l'entreprise sélectionnée.
        /// </summary>
        private async Task<IEnumerable> SearchDealAsync(string filter)
        {
            // Deal results are limited to the quote's company, as for entities and articles.
            var response = await _service.Deal_SearchAsync(new DealSearchRequest() { CompanyId = ItemToEdit?.CompanyId ?? 0, SearchTerm = filter });
            return response?.Data?.Items ?? Enumerable.Empty<DealToList>();
        }

        /// <summary>
        /// Reads .Value on the nullable address id, so it throws when the contractor address is not
        /// set; callers must only use it once AddressId_Contractant has a value.
        /// </summary>
        private bool IsSelectedAddressContractant(BAddressToEdit o) => o.Id == ItemToEdit.AddressId_Contractant.Value;
        /// <summary>
        /// Same rule as the contractor check: AddressId_Facture must have a value before this runs.
        /// </summary>
        private bool IsSelectedAddressFacture(BAddressToEdit o) => o.Id == ItemToEdit.AddressId_Facture.Value;
        /// <summary>
        /// Same rule: AddressId_Livraison must have a value before this runs.
        /// </summary>
        private bool IsSelectedAddressLivraison(BAddressToEdit o) => o.Id == ItemToEdit.AddressId_Livraison.Value;

        /// <summary>
        /// Refreshes the deal associated with this devis.
        /// </summary>
        private async void OnRefreshDeal() => await RefreshDealAsync();
        #endregion
    }
}
