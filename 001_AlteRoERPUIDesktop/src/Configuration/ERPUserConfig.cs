/*
 * Per-user settings that remember the last company, user name and remember flag; the user name is
 * serialized only through EncryptedLastUserName, via the base Protect and Unprotect.
 */
using Accecia.Framework.Net.UI.WPF.Configuration;
using System.Text.Json.Serialization;

namespace AlteRo.ERP.UI.Desktop.Configuration
{
    public class ERPUserConfig : AppConfigBase
    {
        public int LastCompanyId { get; set; }

        public string EncryptedLastUserName
        {
            get => Protect(LastUserName);
            set => LastUserName = Unprotect(value);
        }

        [JsonIgnore]
        public string LastUserName { get; set; } = string.Empty;

        public bool IsRemembered { get; set; }
    }
}
