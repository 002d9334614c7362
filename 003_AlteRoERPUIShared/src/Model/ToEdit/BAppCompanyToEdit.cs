using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    /// <summary>
    /// Screen model of a company (framework AppCompanyToEdit).
    /// </summary>
    public partial class BAppCompanyToEdit : BObjectWithId
    {
        [ObservableProperty] private string? companyName;
        [ObservableProperty] private string? siret;
        [ObservableProperty] private bool isActive = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasLogo))]
        private byte[]? logo_Data;

        public bool HasLogo => Logo_Data != null && Logo_Data.Length > 0;

        /// <summary>
        /// Copies the company register's name and head-office SIRET onto the company; a null
        /// argument leaves it unchanged.
        /// </summary>
        public static void MapPapiToEntity(PAPICompanyResult papi, BAppCompanyToEdit company)
        {
            if (papi is null || company is null)
                return;

            company.CompanyName = papi.NomRaisonSociale ?? papi.NomComplet ?? company.CompanyName;
            if (papi.Siege != null)
                company.Siret = papi.Siege.Siret;
        }
    }
}
