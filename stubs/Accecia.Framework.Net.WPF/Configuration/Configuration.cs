// Stand-in for the in-house Accecia framework: the program's name and the user's local settings (Accecia.Framework.Net.UI.WPF.Configuration).
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Accecia.Framework.Net.UI.WPF.Configuration
{
    public interface IFrameworkConfiguration
    {
        /// <summary>Names the folder the user's settings are kept in.</summary>
        string ApplicationName { get; }
    }

    /// <summary>
    /// Base of the settings kept per user. <see cref="Protect"/> hides a value in the saved file:
    /// Windows DPAPI bound to the current user where it exists, elsewhere a base64 form that is
    /// only an encoding.
    /// </summary>
    public abstract class AppConfigBase
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Accecia.Framework.Net.AppConfig");

        protected string Protect(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            byte[] data = Encoding.UTF8.GetBytes(value);
            if (OperatingSystem.IsWindows())
                data = DpapiProtect(data);
            return Convert.ToBase64String(data);
        }

        /// <summary>The value <see cref="Protect"/> was given, or an empty string when it cannot be read back.</summary>
        protected string Unprotect(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            try
            {
                byte[] data = Convert.FromBase64String(value);
                if (OperatingSystem.IsWindows())
                    data = DpapiUnprotect(data);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex) when (ex is FormatException or CryptographicException)
            {
                return string.Empty;
            }
        }

        // Kept apart so that ProtectedData, which exists only on Windows, is not loaded elsewhere.
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SupportedOSPlatform("windows")]
        private static byte[] DpapiProtect(byte[] data) => ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SupportedOSPlatform("windows")]
        private static byte[] DpapiUnprotect(byte[] data) => ProtectedData.Unprotect(data, Entropy, DataProtectionScope.CurrentUser);
    }

    /// <summary>Settings of a list screen: page size and sort.</summary>
    public abstract class ListViewConfigBase : AppConfigBase
    {
        public int PageSize { get; set; } = 50;

        public string? SortMember { get; set; }

        public bool IsAscending { get; set; } = true;
    }

    public interface ILocalConfigService<T> where T : class, new()
    {
        /// <summary>The saved settings, or null when none are saved (or the file cannot be read).</summary>
        T? Get(string? key = null);

        /// <summary>Saves the settings; <paramref name="key"/> keeps a separate copy under that name.</summary>
        void Save(string? key, T config);
    }

    /// <summary>One JSON file per settings type (and key) under %LOCALAPPDATA%\&lt;ApplicationName&gt;\.</summary>
    public class LocalConfigService<T>(IFrameworkConfiguration configuration) : ILocalConfigService<T> where T : class, new()
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        public T? Get(string? key = null)
        {
            string path = PathFor(key);
            if (!File.Exists(path))
                return null;
            try
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions);
            }
            catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }

        public void Save(string? key, T config)
        {
            string path = PathFor(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(config, JsonOptions));
        }

        private string PathFor(string? key)
        {
            string name = string.IsNullOrEmpty(key) ? typeof(T).Name : $"{typeof(T).Name}.{key}";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), configuration.ApplicationName, name + ".json");
        }
    }
}
