// Stand-in for the in-house Accecia framework: search, delete, password, update and file messages (Accecia.Framework.Net.Core.Model.Service).
using Accecia.Framework.Net.Core.Model.DTO;

namespace Accecia.Framework.Net.Core.Model.Service
{
    public class BaseSearchRequest
    {
        public string? SearchTerm { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 50;
        public bool? IsActive { get; set; }
        public string? SortMember { get; set; }
        public bool IsAscending { get; set; } = true;
    }

    public class BaseSearchResponse<T>
    {
        public List<T> Items { get; set; } = new();
        public int TotalItemsCount { get; set; }
    }

    public class DeleteRequest
    {
        public DeleteRequest() { }
        public DeleteRequest(int id) { Id = id; }
        public int Id { get; set; }
    }

    public class CompanySearchRequest : BaseSearchRequest { }
    public class CompanySearchResponse : BaseSearchResponse<AppCompanyToList> { }
    public class UserSearchRequest : BaseSearchRequest { public int CompanyId { get; set; } }
    public class UserSearchResponse : BaseSearchResponse<AppUserToList> { }
    public class UserGroupSearchRequest : BaseSearchRequest { }
    public class UserGroupSearchResponse : BaseSearchResponse<AppUserGroupToList> { }
    public class NumberingSearchRequest : BaseSearchRequest { public int? CompanyId { get; set; } }
    public class NumberingSearchResponse : BaseSearchResponse<AppNumberingToEdit> { }
    public class CompanyReportSearchRequest : BaseSearchRequest { public int CompanyId { get; set; } }

    public class UpdatePasswordRequest
    {
        public string? OldPassword { get; set; }
        public string? NewPassword { get; set; }
        public string? RsaXmlPublicKey { get; set; }
    }

    public class ResetPasswordRequest
    {
        public int UserId { get; set; }
        public string? TempPassword { get; set; }
        public string? RsaXmlPublicKey { get; set; }
    }

    public class CheckForUpdateResponse
    {
        public bool IsUpToDate { get; set; }
        public string? NewAppDownloadUri { get; set; }
        public string? NewAppFileHash { get; set; }
    }

    public class FileUploadResponse
    {
        public string? FileGUID { get; set; }
        public string? FileHash { get; set; }
    }

    public class AppFile_SaveRequest
    {
        public string? TempFileGUID { get; set; }
        public string? OriginalFileName { get; set; }
        public string? FileHash { get; set; }
    }

    public class AppFile_SaveResponse
    {
        public int AppFileId { get; set; }
    }
}
