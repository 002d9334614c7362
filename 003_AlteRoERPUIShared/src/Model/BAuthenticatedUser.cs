using Accecia.Framework.Net.Core.Model.Base;
using System.Collections.Generic;

namespace AlteRo.ERP.UI.Shared.Model
{
    public class BAuthenticatedUser : AuthenticatedUserBase
    {
        public string FullName => this.FirstName + " " + this.LastName.ToUpper();
        public long AccessRights { get; set; }
        public bool HasPermission(AlteRo.ERP.Shared.Enums.AccessRights requiredRight)
        {
            // None means no requirement and is granted without looking at AccessRights.
            if (requiredRight == AlteRo.ERP.Shared.Enums.AccessRights.None)
                return true;
            // Any shared bit grants access: required 0b0110 and user 0b0010 gives 2, not 0, so
            // true.
            return (AccessRights & (long)requiredRight) != 0;
        }

        // Liste des sociétés accessibles en chantier pour l'utilisateur courant.
        // Doit être rempli après connexion depuis une méthode dans IERPService (ex: AppUser_GetAccessibleCompaniesAsync)
        // car non renvoyé nativement par le LoginController de AlteRo.ERP.
        public List<Accecia.Framework.Net.Core.Model.DTO.AppCompanyToList> AvailableCompanies { get; set; } = new List<Accecia.Framework.Net.Core.Model.DTO.AppCompanyToList>();
    }
}
