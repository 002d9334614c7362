// Stand-in for the in-house Accecia framework: the company-register client, searched by name, SIREN or SIRET and read by SIRET over HttpClient, and its registration (Accecia.Framework.Net.Core.Services.PAPIs).
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model;
using Accecia.Framework.Net.Core.Services.PAPIs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Accecia.Framework.Net.Core.Services.PAPIs
{
    public interface IPAPICompanyService
    {
        /// <summary>At most max companies whose name, SIREN, SIRET or VAT number matches the term; empty when the register does not answer.</summary>
        Task<List<PAPICompanyResult>> SearchAsync(string term, int max);

        /// <summary>The company of that establishment; null when unknown or when the register does not answer.</summary>
        Task<PAPICompanyResult?> GetBySiretAsync(string siret);
    }

    public class PAPIOptions
    {
        public string UserAgent { get; set; } = "Accecia-Framework";

        /// <summary>The register's base address (a setting); without it no call is made.</summary>
        public string? BaseUrl { get; set; }
    }

    /// <summary>Calls GET {BaseUrl}search?q=&amp;per_page= (answer { results: [...] }) and GET {BaseUrl}siret/{siret}, in snake_case JSON.</summary>
    public class PAPICompanyService(HttpClient http) : IPAPICompanyService
    {
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        private readonly IAppLogger _logger = new NLogAdapter(nameof(PAPICompanyService));

        private sealed class SearchAnswer
        {
            public List<PAPICompanyResult>? Results { get; set; }
        }

        public async Task<List<PAPICompanyResult>> SearchAsync(string term, int max)
        {
            if (string.IsNullOrWhiteSpace(term)) return [];
            var answer = await GetAsync<SearchAnswer>($"search?q={Uri.EscapeDataString(term.Trim())}&per_page={Math.Max(1, max)}");
            return answer?.Results ?? [];
        }

        public async Task<PAPICompanyResult?> GetBySiretAsync(string siret)
        {
            string digits = new(siret.Where(char.IsAsciiDigit).ToArray());
            return digits.Length == 14 ? await GetAsync<PAPICompanyResult>($"siret/{digits}") : null;
        }

        private async Task<T?> GetAsync<T>(string route) where T : class
        {
            if (http.BaseAddress == null)
            {
                _logger.Warn("Registre des entreprises : adresse non configurée (PAPIOptions.BaseUrl).");
                return null;
            }
            try
            {
                using var response = await http.GetAsync(route);
                if (response.IsSuccessStatusCode) return await response.Content.ReadFromJsonAsync<T>(Json);
                _logger.Warn($"Registre des entreprises : {(int)response.StatusCode} pour {route}.");
                return null;
            }
            catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException)
            {
                _logger.Warn($"Registre des entreprises injoignable ({route}) : {ex.Message}");
                return null;
            }
        }
    }
}

namespace Accecia.Framework.Net.Core.Extensions
{
    public static class PAPIServiceCollectionExtensions
    {
        /// <summary>Registers IPAPICompanyService as a typed HttpClient configured by the options.</summary>
        public static IServiceCollection AddPAPIClient(this IServiceCollection services, Action<PAPIOptions> configure)
        {
            services.Configure(configure);
            services.AddHttpClient<IPAPICompanyService, PAPICompanyService>((sp, client) =>
            {
                var options = sp.GetRequiredService<IOptions<PAPIOptions>>().Value;
                if (!string.IsNullOrWhiteSpace(options.BaseUrl))
                    client.BaseAddress = new Uri(options.BaseUrl.EndsWith('/') ? options.BaseUrl : options.BaseUrl + "/");
                client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", options.UserAgent);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            });
            return services;
        }
    }
}
