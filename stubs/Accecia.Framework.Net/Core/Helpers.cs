// Stand-in for the in-house Accecia framework: extension methods and helpers (Accecia.Framework.Net.Core.Extensions / .Helpers).
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Accecia.Framework.Net.Core.Extensions
{
    public static class CoreExtensions
    {
        /// <summary>The value's [Description], else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        public static DateTime EndOfMonth(this DateTime date)
            => new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));

        /// <summary>French intra-community VAT number from a SIREN: FR + key + SIREN, key = (12 + 3 × (SIREN mod 97)) mod 97.</summary>
        public static string CalculateTvaIntra(this string siren)
        {
            var digits = new string(siren.Where(char.IsDigit).ToArray());
            if (digits.Length != 9 || !long.TryParse(digits, out long number)) return string.Empty;
            long key = (12 + 3 * (number % 97)) % 97;
            return $"FR{key:00}{digits}";
        }
    }
}

namespace Accecia.Framework.Net.Core.Helpers
{
    public static class HashHelper
    {
        public static string CalculateSHA256(string path)
        {
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
    }

    public static class FileHelper
    {
        /// <summary>Replaces the characters a file name may not hold with '_'.</summary>
        public static string CleanFileSystemCaracters(string fileName)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToHashSet();
            return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }

    /// <summary>RSA with OAEP-SHA256 over the value's JSON form, as base64.</summary>
    public static class RSAHelper
    {
        public static RSA BuildFromXmlString(string xml)
        {
            var rsa = RSA.Create();
            rsa.FromXmlString(xml);
            return rsa;
        }

        public static string Encrypt<T>(RSA rsa, T value)
            => Convert.ToBase64String(rsa.Encrypt(JsonSerializer.SerializeToUtf8Bytes(value), RSAEncryptionPadding.OaepSHA256));

        public static T? Decrypt<T>(RSA rsa, string cipher)
            => JsonSerializer.Deserialize<T>(rsa.Decrypt(Convert.FromBase64String(cipher), RSAEncryptionPadding.OaepSHA256));
    }

    /// <summary>Downloads a URI to a file, reporting progress as it goes.</summary>
    public sealed class ProgressiveDownloader : IDisposable
    {
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        private readonly string _uri;
        private readonly string _path;
        private readonly CancellationToken _ct;
        private readonly HttpClient _http = new();

        public event ProgressChangedHandler? ProgressChanged;

        public ProgressiveDownloader(string uri, string path, CancellationToken ct)
        {
            _uri = uri;
            _path = path;
            _ct = ct;
        }

        public async Task StartDownloadAsync()
        {
            using var response = await _http.GetAsync(_uri, HttpCompletionOption.ResponseHeadersRead, _ct);
            response.EnsureSuccessStatusCode();
            long? total = response.Content.Headers.ContentLength;
            await using var input = await response.Content.ReadAsStreamAsync(_ct);
            await using var output = File.Create(_path);
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, _ct)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), _ct);
                done += read;
                ProgressChanged?.Invoke(total, done, total > 0 ? Math.Round(done * 100d / total.Value, 2) : null);
            }
        }

        public void Dispose() => _http.Dispose();
    }
}
