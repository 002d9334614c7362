/*
 * Binds the generic security service to BAuthenticatedUser, handing the HTTP client factory,
 * account store and optional logger unchanged to its base.
 */
using System.Net.Http;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Services;
using AlteRo.ERP.UI.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Services;

/// <summary>
/// The logger is cast to the non-generic IAppLogger expected by the base constructor, so a null
/// logger passes through as null.
/// </summary>
public class ERPSecurityService(IHttpClientFactory factory, AccountStoreBase<BAuthenticatedUser> accountStore, IAppLogger<ERPSecurityService>? logger)
     : SecurityService<BAuthenticatedUser>(factory, accountStore, (IAppLogger?)logger)
{
}
