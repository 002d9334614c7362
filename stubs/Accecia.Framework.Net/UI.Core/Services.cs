// Stand-in for the in-house Accecia framework: the HTTP client base, account store and security service (Accecia.Framework.Net.UI.Core.Services).
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Base;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Accecia.Framework.Net.UI.Core.Services.Abstractions
{
    public interface IFileService
    {
    }

    public interface IUIService
    {
    }

    public interface ISecurityService<TUser> where TUser : AuthenticatedUserBase
    {
        Task<ApiResult<AuthenticationResponse<TUser>>> AuthenticateAsync(string? userName, string password);
        Task<ApiResult<AuthenticationResponse<TUser>>> AuthenticateBySecurityIdentifierAsync(string securityIdentifier);
        Task<CheckForUpdateResponse?> CheckUpdateAsync(string appName, string version);
    }

    /// <summary>The answer to a sign-in: its status and, when signed in, the user.</summary>
    public class AuthenticationResponse<TUser>
    {
        public AuthenticationStatus Status { get; set; }
        public TUser? User { get; set; }
        public string? Message { get; set; }
    }
}

namespace Accecia.Framework.Net.UI.Core.Services
{
    /// <summary>The signed-in user of this session.</summary>
    public partial class AccountStoreBase<TUser> : ObservableObject where TUser : AuthenticatedUserBase
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CurrentUserDisplay), nameof(IsAuthenticated))]
        private TUser? currentUser;

        public bool IsAuthenticated => CurrentUser != null;

        public string CurrentUserDisplay => CurrentUser == null ? string.Empty : $"{CurrentUser.FirstName} {CurrentUser.LastName}".Trim();
    }

    /// <summary>
    /// Passes requests on (the shared cookie container carries the session); a 401 answer from
    /// outside the security routes means the session has ended, so the store's user is cleared.
    /// The 401 itself is returned unchanged.
    /// </summary>
    public class AuthenticatingHandler<TUser>(AccountStoreBase<TUser> store) : DelegatingHandler where TUser : AuthenticatedUserBase
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (response.StatusCode == HttpStatusCode.Unauthorized && request.RequestUri?.AbsolutePath.Contains("/security/") != true)
                store.CurrentUser = null;
            return response;
        }
    }

    /// <summary>JSON calls to the API over the named client "AcceciaAPI"; every answer becomes an ApiResult.</summary>
    public class ApiService<TUser> where TUser : AuthenticatedUserBase
    {
        public const string ClientName = "AcceciaAPI";
        protected static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        protected readonly HttpClient _http;
        protected readonly AccountStoreBase<TUser> _accountStore;
        protected readonly IAppLogger _logger;
        protected readonly IMapper _mapper;

        public ApiService(IHttpClientFactory factory, AccountStoreBase<TUser> store, IAppLogger? logger, IMapper? mapper = null)
        {
            _http = factory.CreateClient(ClientName);
            _accountStore = store;
            _logger = logger ?? new NLogAdapter(GetType().Name);
            _mapper = mapper!;
        }

        public Task<ApiResult<T>> GetAsync<T>(string route, Dictionary<string, object?>? queryParams = null, CancellationToken cancelToken = default)
            => SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, WithQuery(route, queryParams)), cancelToken);

        public Task<ApiResult<T>> PostAsync<T>(string route, object? dto, CancellationToken cancelToken = default)
            => SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, route) { Content = JsonContent.Create(dto, dto?.GetType() ?? typeof(object), options: JsonOptions) }, cancelToken);

        public Task<ApiResult<T>> DeleteAsync<T>(string route, Dictionary<string, object?> queryParams, CancellationToken cancelToken = default)
            => SendAsync<T>(new HttpRequestMessage(HttpMethod.Delete, WithQuery(route, queryParams)), cancelToken);

        public Task<ApiResult<DeleteResult?>> DeleteAsync(string route, CancellationToken cancelToken = default)
            => SendAsync<DeleteResult?>(new HttpRequestMessage(HttpMethod.Delete, route), cancelToken);

        protected async Task<ApiResult<T>> SendAsync<T>(HttpRequestMessage request, CancellationToken cancelToken)
        {
            try
            {
                using (request)
                using (var response = await _http.SendAsync(request, cancelToken))
                {
                    string body = await response.Content.ReadAsStringAsync(cancelToken);
                    if (!response.IsSuccessStatusCode)
                        return ApiResult<T>.Failure(ErrorText(body, response), (int)response.StatusCode);
                    if (string.IsNullOrWhiteSpace(body))
                        return ApiResult<T>.Ok(default);
                    return ApiResult<T>.Ok(JsonSerializer.Deserialize<T>(body, JsonOptions));
                }
            }
            catch (OperationCanceledException) when (cancelToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or JsonException or OperationCanceledException)
            {
                _logger.Warn($"{request.Method} {request.RequestUri} : {ex.Message}");
                return ApiResult<T>.Failure(ex.Message, 0);
            }
        }

        private static string ErrorText(string body, HttpResponseMessage response)
        {
            if (string.IsNullOrWhiteSpace(body)) return response.ReasonPhrase ?? ((int)response.StatusCode).ToString(CultureInfo.InvariantCulture);
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind == JsonValueKind.String) return doc.RootElement.GetString()!;
                foreach (var name in new[] { "message", "detail", "title" })
                    if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String)
                        return v.GetString()!;
            }
            catch (JsonException) { }
            return body;
        }

        protected static string WithQuery(string route, IDictionary<string, object?>? queryParams)
        {
            if (queryParams == null || queryParams.Count == 0) return route;
            var parts = queryParams.Where(p => p.Value != null)
                .Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(Format(p.Value!))}");
            return route + (route.Contains('?') ? "&" : "?") + string.Join("&", parts);
        }

        private static string Format(object value) => value switch
        {
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
            DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
            DateOnly d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>ApiService with file transfer: upload to a temporary file on the server, download of a stored file.</summary>
    public class FileService<TUser>(IHttpClientFactory factory, AccountStoreBase<TUser> store, IAppLogger logger, IMapper mapper)
        : ApiService<TUser>(factory, store, logger, mapper), IFileService where TUser : AuthenticatedUserBase
    {
        public async Task<ApiResult<FileUploadResponse?>> UploadAsync(string localFilePath)
        {
            var content = new MultipartFormDataContent();
            var file = new ByteArrayContent(await File.ReadAllBytesAsync(localFilePath));
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            content.Add(file, "file", Path.GetFileName(localFilePath));
            return await SendAsync<FileUploadResponse?>(new HttpRequestMessage(HttpMethod.Post, "filecontroller/upload") { Content = content }, default);
        }

        /// <summary>Writes the stored file to destinationPath; throws when the server refuses.</summary>
        public async Task DownloadAsync(int appFileId, bool asAttachment, string destinationPath)
        {
            using var response = await _http.GetAsync(WithQuery("filecontroller/appfiledownload", new Dictionary<string, object?> { ["appFileId"] = appFileId, ["asAttachment"] = asAttachment }));
            response.EnsureSuccessStatusCode();
            await using var output = File.Create(destinationPath);
            await response.Content.CopyToAsync(output);
        }
    }

    /// <summary>Sign-in by name and password or by Windows SID, and the update check; a sign-in fills the account store.</summary>
    public class SecurityService<TUser>(IHttpClientFactory factory, AccountStoreBase<TUser> store, IAppLogger? logger)
        : ApiService<TUser>(factory, store, logger), ISecurityService<TUser> where TUser : AuthenticatedUserBase
    {
        public async Task<ApiResult<AuthenticationResponse<TUser>>> AuthenticateAsync(string? userName, string password)
        {
            var key = await GetAsync<string>("security/getrsakey");
            if (!key.IsSuccess || key.Data == null)
                return ApiResult<AuthenticationResponse<TUser>>.Failure(key.ErrorMessage ?? "Serveur injoignable", key.StatusCode);
            using var rsa = RSAHelper.BuildFromXmlString(key.Data);
            var result = await PostAsync<AuthenticationResponse<TUser>>("security/authenticate",
                new { UserName = userName, Password = RSAHelper.Encrypt(rsa, password), RsaXmlPublicKey = key.Data });
            return Accept(result);
        }

        public async Task<ApiResult<AuthenticationResponse<TUser>>> AuthenticateBySecurityIdentifierAsync(string securityIdentifier)
            => Accept(await PostAsync<AuthenticationResponse<TUser>>("security/authenticatebysid", new { SecurityIdentifier = securityIdentifier }));

        public async Task<CheckForUpdateResponse?> CheckUpdateAsync(string appName, string version)
        {
            var result = await GetAsync<CheckForUpdateResponse>("security/checkupdate", new Dictionary<string, object?> { ["appName"] = appName, ["version"] = version });
            return result.IsSuccess ? result.Data : null;
        }

        private ApiResult<AuthenticationResponse<TUser>> Accept(ApiResult<AuthenticationResponse<TUser>> result)
        {
            _accountStore.CurrentUser = result.IsSuccess ? result.Data?.User : null;
            return result;
        }
    }
}
