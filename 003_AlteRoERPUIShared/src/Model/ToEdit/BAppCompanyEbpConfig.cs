/*
 * Holds per-company settings: two optional connection strings and an active flag that starts true.
 * These three raise change notifications; CompanyId does not.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    public partial class BAppCompanyEbpConfig:BObjectWithId
    {

        public int CompanyId { get; set; }

        [ObservableProperty]
        private bool isActive =true;

        [ObservableProperty]
        private string? gescomConnectionString;

        [ObservableProperty]
        private string? comptaConnectionString;


    }
}
