// Stand-in for the in-house Accecia framework: company, user, group, numbering, bank account and report records (Accecia.Framework.Net.Core.Model.DTO).
namespace Accecia.Framework.Net.Core.Model.DTO
{
    public class AppCompanyToList
    {
        public int Id { get; set; }
        public string? CompanyName { get; set; }
        public bool IsActive { get; set; }
    }

    public class AppCompanyToEdit
    {
        public int? Id { get; set; }
        public string? CompanyName { get; set; }
        public string? Siret { get; set; }
        public bool IsActive { get; set; } = true;
        public byte[]? Logo_Data { get; set; }
    }

    public class AppUserToList
    {
        public int Id { get; set; }
        public string? UserName { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string FullName => $"{FirstName} {LastName}".Trim();
        public bool IsActive { get; set; }
    }

    public class AppUserToEdit
    {
        public int? Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? SecurityIdentifier { get; set; }
        public string? UserName { get; set; }
        public bool IsActive { get; set; } = true;
        public DateTime? LockedOutTS { get; set; }
        public int LoginFailedAttempts { get; set; }
        public bool MustChangePassword { get; set; }
        public List<AppUserMembershipToEdit>? UserMemberships { get; set; }
    }

    public class AppUserMembershipToEdit
    {
        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public bool IsInGroup { get; set; }
        public AppUserGroupToList UserGroup { get; set; } = new();
    }

    public class AppUserGroupToList
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public bool IsActive { get; set; }
    }

    public class AppUserGroupToEdit
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public long? AccessRights { get; set; }
        public bool IsActive { get; set; }
        public List<AppUserGroupMembershipToEdit>? UserGroupMemberships { get; set; }
    }

    public class AppUserGroupMembershipToEdit
    {
        public AppUserToList User { get; set; } = new();
        public int CompanyId { get; set; }
        public int UserGroupId { get; set; }
        public bool IsInGroup { get; set; }
    }

    public class AppNumberingToEdit
    {
        public int? Id { get; set; }
        public string? Title { get; set; }
        public short? DocumentType { get; set; }
        public short? CounterInitialisationMode { get; set; }
        public string? NumberFormat { get; set; }
        public int? FiscalYearStartMonth { get; set; }
        public bool? IsActive { get; set; }
        public int? AppCompanyId { get; set; }
    }

    public class AppCompanyRIBToEdit
    {
        public int? Id { get; set; }
        public int? AppCompanyId { get; set; }
        public string? Name { get; set; }
        public string? Banque { get; set; }
        public string? Code { get; set; }
        public string? Guichet { get; set; }
        public string? Compte { get; set; }
        public string? Cle { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; } = true;
        public string? IBAN { get; set; }
        public string? BicSwift { get; set; }
    }

    public class AppCompanyRIBToList : AppCompanyRIBToEdit
    {
    }

    public class AppCompanyReportToList
    {
        public int AppCompanyId { get; set; }
        public short ReportType { get; set; }
        public bool IsActive { get; set; } = true;
        public string? EmailSubject { get; set; }
        public string? EmailBody { get; set; }
    }

    public class AppCompanyReportToEdit : AppCompanyReportToList
    {
        public byte[]? Report_Data { get; set; }
    }
}
