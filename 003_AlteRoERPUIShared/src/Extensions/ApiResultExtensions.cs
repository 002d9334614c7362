/*
 * Converts an ApiResult's payload to another type with AutoMapper on success; on failure it
 * carries the error message (null becomes empty) and the status code across.
 */
using Accecia.Framework.Net.UI.Core.Model;
using AutoMapper;

namespace AlteRo.ERP.UI.Shared.Extensions
{
    public static class ApiResultExtensions
    {
        public static ApiResult<TDest> MapTo<TSrc, TDest>(this ApiResult<TSrc> result, IMapper mapper)
        {
            if (!result.IsSuccess)
                return ApiResult<TDest>.Failure(result.ErrorMessage ?? string.Empty, result.StatusCode);

            return ApiResult<TDest>.Ok(mapper.Map<TDest>(result.Data));
        }
    }
}
