/*
 * Record passed as a message, carrying the company that is now current.
 */
using Accecia.Framework.Net.Core.Model.DTO;

namespace AlteRo.ERP.UI.Shared.Messages
{
    public record CompanyChangedMessage(AppCompanyToList CurrentCompany);
}
