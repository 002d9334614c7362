/*
 * Adds no filters beyond those of BaseSearchRequest.
 */
using Accecia.Framework.Net.Core.Model.Service;

namespace AlteRo.ERP.Shared.Model.Service;

public class LdapUsersSearchRequest : BaseSearchRequest
{
}
