/*
 * Numbering search, read and save calls against the numbering controller. The search returns the
 * server's NumberingSearchResponse as it arrives. The read converts the AppNumberingToEdit DTO to
 * BAppNumberingToEdit, and the save converts the other way before posting. Failures are logged as
 * warnings and the ApiResult is returned to the caller without throwing.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
    public partial class ERPService 
    {
        public async Task<ApiResult<NumberingSearchResponse>> Numbering_Search(NumberingSearchRequest searchRequest, CancellationToken cancelToken)
        {
            var result = await PostAsync<NumberingSearchResponse>(Accecia.Framework.Net.Core.Routes.Combine("numberingcontroller", "numberingsearch"), searchRequest, cancelToken);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier recherche Numberings : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<BAppNumberingToEdit>> Numbering_GetForEdit(int numberingId)
        {
            // The id goes out under the numberingId key of the parameter dictionary.
            var result = await GetAsync<AppNumberingToEdit>(Accecia.Framework.Net.Core.Routes.Combine("numberingcontroller", "numberinggetforedit"), new Dictionary<string, object> { ["numberingId"] = numberingId });
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier lecture Numbering: {result.ErrorMessage}");
            }
            // MapTo converts the DTO result to the view-model result whether or not the call
            // succeeded.
            return ApiResultExtensions.MapTo<AppNumberingToEdit, BAppNumberingToEdit>(result, _mapper);
        }

        public async Task<ApiResult<int?>> Numbering_Edit(BAppNumberingToEdit numbering)
        {
            // The view model is mapped back to AppNumberingToEdit because the endpoint receives
            // the shared DTO as its body.
            var requestVM = _mapper.Map<AppNumberingToEdit>(numbering);
            var result = await PostAsync<int?>(Accecia.Framework.Net.Core.Routes.Combine("numberingcontroller", "numberingedit"), requestVM);
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec métier edit Numbering: {result.ErrorMessage}");
            }
            return result;
        }
    }
}
