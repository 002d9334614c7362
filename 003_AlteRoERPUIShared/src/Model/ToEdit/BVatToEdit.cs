/*
 * Editable record that mixes plain and observable properties.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BVatToEdit : BObjectWithId
    {
        /// <summary>
        /// CompanyId and EbpId are plain auto-properties, so changing them raises no
        /// property-changed notification, unlike the generated ones.
        /// </summary>
        public int CompanyId { get; set; }
        public Guid? EbpId { get; set;}
        [ObservableProperty] private string? description;
        [ObservableProperty] private decimal rate;
        [ObservableProperty] private string? codeComptable;
    }
}
