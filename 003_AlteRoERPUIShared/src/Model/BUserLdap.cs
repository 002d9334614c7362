/*
 * Adds to the LDAP user a label of first name, name and login, which ToString also returns.
 */
using Accecia.Framework.Net.Core.Model.LDAP;

namespace AlteRo.ERP.UI.Shared.Model
{
    public class BUserLdap : UserLdap
    {
        public string DisplayName => $"{this.FirstName} {this.Name} ({this.Login})";
        public override string ToString() => DisplayName;
    }
}
