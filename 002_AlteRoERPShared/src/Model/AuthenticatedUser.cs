/*
 * Extends the framework's authenticated user with the companies it can use, starting as an empty
 * list.
 */
using Accecia.Framework.Net.Core.Model.Base;
using Accecia.Framework.Net.Core.Model.DTO;

namespace AlteRo.ERP.Shared.Model
{
    public class AuthenticatedUser : AuthenticatedUserBase
    {
        public List<AppCompanyToList> AvailableCompanies { get; set; } = new List<AppCompanyToList>();
    }
}
