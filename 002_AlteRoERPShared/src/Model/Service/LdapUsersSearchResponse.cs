/*
 * Search result carrying UserLdap rows from the framework LDAP model.
 */
using Accecia.Framework.Net.Core.Model.LDAP;
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class LdapUsersSearchResponse : BaseSearchResponse<UserLdap>
{
}
