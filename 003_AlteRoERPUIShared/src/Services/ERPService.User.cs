using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService
    {
        public async Task<ApiResult<UserSearchResponse>> User_SearchAsync(UserSearchRequest searchRequest
            , CancellationToken cancelToken = default)
        {
            // The route names the 'usercontroller' prefix explicitly, following the prefix rule
            // stated in the VAT part of this class.
            var result = await base.PostAsync<UserSearchResponse>(Routes.Combine("usercontroller", "userssearch"), searchRequest, cancelToken);
            // Failures are only logged; the result is still returned, so the caller decides how to
            // react.
            if (!result.IsSuccess)
                _logger.Warn($"Échec métier recherche Users: {result.ErrorMessage}");
            return result;
        }
    }
}
