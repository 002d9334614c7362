/*
 * Stores, per company id, two connection strings marked with the framework's Encrypted attribute
 * and an active flag that starts true on a new instance.
 */
using Accecia.Framework.Net.Core.Attributes;

namespace AlteRo.ERP.Shared.Model
{
    public class AppCompanyEbpConfig
    {
        public int? Id { get; set; }

        public int CompanyId { get; set; }

        [Encrypted]
        public string? GescomConnectionString { get; set; }

        [Encrypted]
        public string? ComptaConnectionString { get; set; }

        public bool IsActive { get; set; } = true;
    }
}
