using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.UI.Core.Model;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Extensions;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Net.Http.Json;

namespace AlteRo.ERP.UI.Shared.Services
{
    /// <summary>
    /// Partie "Relances" du service ERP (Client).
    /// Convention identique à ERPService_Intervention.cs :
    /// les méthodes retournent ApiResult&lt;T&gt; et le ViewModel est mappé
    /// depuis le DTO par ApiResultExtensions.MapTo.
    ///
    /// Endpoints à exposer côté API :
    ///   relancesearchbyfacture GET ?factureId=      -> List&lt;RelanceToEdit&gt;
    ///   relancegetforedit    GET ?factureId=&amp;relanceParametresId=  -> RelanceToEdit
    /// </summary>
    public partial class ERPService 
    {
        /// <summary>
        /// Returns every reminder for one invoice, mapped as a whole list.
        /// </summary>
        public async Task<ApiResult<List<BRelanceToEdit>>> Relance_SearchByFactureAsync(int factureId)
        {
            var result = await GetAsync<List<RelanceToEdit>>(Accecia.Framework.Net.Core.Routes.Combine("relancecontroller", "relancesearchbyfacture"),
                new Dictionary<string, object> { ["factureId"] = factureId });

            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Relance_SearchByFactureAsync (id={factureId}) : {result.ErrorMessage}");
            }

            // The whole list is mapped in one step; the status of a failed call is kept in the
            // mapped result.
            return ApiResultExtensions.MapTo<List<RelanceToEdit>, List<BRelanceToEdit>>(result, _mapper);
        }

        /// <summary>
        /// A reminder is identified by the invoice and the reminder settings together; both query
        /// keys are needed.
        /// </summary>
        public async Task<ApiResult<BRelanceToEdit?>> Relance_GetForEditAsync(int factureId, int relanceParametresId)
        {
            var result = await GetAsync<RelanceToEdit>(Accecia.Framework.Net.Core.Routes.Combine("relancecontroller", "relancegetforedit"),
                new Dictionary<string, object> { ["factureId"] = factureId, ["relanceParametresId"] = relanceParametresId });
            if (!result.IsSuccess)
            {
                _logger.Warn($"Échec Relance_GetForEditAsync : {result.ErrorMessage}");
            }
            // The result type is nullable because the mapping may yield no reminder.
            return ApiResultExtensions.MapTo<RelanceToEdit, BRelanceToEdit>(result, _mapper);
        }
    }
}
