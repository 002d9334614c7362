/*
 * Holds an editable company bank account record; the CommunityToolkit generator turns each field
 * into a public property that raises change notifications, so the class must stay partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Accecia.Framework.Net.UI.Core.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BAppCompanyRIBToEdit : BObjectWithId
    {
        #region Attributs
        /// <summary>
        /// Nullable, so a record not yet linked to a company has no id.
        /// </summary>
        [ObservableProperty]
        private int? appCompanyId;

        [ObservableProperty]
        private string name;

        [ObservableProperty]
        private string banque;

        [ObservableProperty]
        private string code;

        [ObservableProperty]
        private string guichet;

        [ObservableProperty]
        private string compte;

        [ObservableProperty]
        private string cle;

        /// <summary>
        /// Both flags start true, so a new instance begins as default and active.
        /// </summary>
        [ObservableProperty]
        private bool isDefault = true;

        [ObservableProperty]
        private bool isActive = true;

        /// <summary>
        /// The generator capitalizes only the first letter, giving the property name IBAN.
        /// </summary>
        [ObservableProperty]
        private string iBAN;

        [ObservableProperty]
        private string bicSwift;
        #endregion
    }
}
