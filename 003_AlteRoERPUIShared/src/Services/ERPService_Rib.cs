/*
 * Bank details (RIB) calls for a company that list, read, save and delete against the rib
 * controller, plus a local list-mapping helper. The list comes back as AppCompanyRIBToList items
 * without mapping, and TryMapRibsList lets a caller turn them into BAppCompanyRIBToEdit view
 * models. Read and save convert between the AppCompanyRIBToEdit DTO and its view model, while
 * delete posts a DeleteRequest. Failures are logged and the result is still returned.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
    /// <summary>
    /// Partie "RIB" du service ERP (Client).
    /// Convention identique à ERPService_Reglement.cs.
    ///
    /// Endpoints à exposer côté API (controller RibController) :
    ///
    ///   GET  /ribcontroller/ribsearch           ?companyId=&lt;int&gt;                   -> List&lt;AppCompanyRIBToList&gt;
    ///   GET  /ribcontroller/ribgetforedit       ?id=&lt;int&gt;                          -> AppCompanyRIBToEdit
    ///   POST /ribcontroller/ribedit             body: AppCompanyRIBToEdit          -> int?
    /// </summary>
    public partial class ERPService
    {
        public async Task<ApiResult<List<AppCompanyRIBToList>>> Rib_SearchAsync(int companyId)
        {
            // Only this call builds its route with Routes.Combine; the other calls here pass the
            // path as a literal string.
            var result = await GetAsync<List<AppCompanyRIBToList>>(
                Accecia.Framework.Net.Core.Routes.Combine("ribcontroller", "ribsearch"), new Dictionary<string, object> { ["companyId"] = companyId });

            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Rib_SearchAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public async Task<ApiResult<BAppCompanyRIBToEdit>> Rib_GetForEditAsync(int id)
        {
            // The id is sent under the key id, and MapTo then converts the AppCompanyRIBToEdit
            // result whether it failed or not.
            var result = await GetAsync<AppCompanyRIBToEdit>(
                "ribcontroller/ribgetforedit", new Dictionary<string, object> { ["id"] = id });

            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Rib_GetForEditAsync (id={id}) : {result.ErrorMessage}");
            }
            return ApiResultExtensions.MapTo<AppCompanyRIBToEdit, BAppCompanyRIBToEdit>(result, _mapper);
        }

        public async Task<ApiResult<int?>> Rib_EditAsync(BAppCompanyRIBToEdit rib)
        {
            var requestVM = _mapper.Map<AppCompanyRIBToEdit>(rib);
            // The view model is mapped to AppCompanyRIBToEdit first because that DTO is the posted
            // body, and the int? payload comes back unchanged.
            var result = await PostAsync<int?>("ribcontroller/ribedit", requestVM);

            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Rib_EditAsync : {result.ErrorMessage}");
            }
            return result;
        }

        public List<BAppCompanyRIBToEdit> TryMapRibsList(List<AppCompanyRIBToList> ribs)
        {
            // Makes no request and logs nothing; it only maps a list that was already fetched, for
            // example by Rib_SearchAsync, into edit view models.
            return _mapper.Map<List<BAppCompanyRIBToEdit>>(ribs);
        }
    

      public async Task<ApiResult<DeleteResult?>> Rib_DeleteAsync(int id)
      {
         // The id travels in a DeleteRequest body, and a warning naming the id is logged on
         // failure before the result is returned either way.
         var result = await PostAsync<DeleteResult?>("ribcontroller/ribdelete", new DeleteRequest(id));
         if (!result.IsSuccess) _logger.Warn($"Échec Rib_DeleteAsync (id={id}) : {result.ErrorMessage}");
         return result;
      }
}
}
