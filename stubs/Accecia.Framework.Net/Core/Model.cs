// Stand-in for the in-house Accecia framework: base models, enums, DTOs and LDAP user (Accecia.Framework.Net.Core.Model.*).
namespace Accecia.Framework.Net.Core.Model.Base
{
    public class ObjectWithId
    {
        public int Id { get; set; }
    }

    public class AuthenticatedUserBase
    {
        public int Id { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
    }
}

namespace Accecia.Framework.Net.Core.Model.Enums
{
    /// <summary>Outcome of a delete. The success names are aliases of one value.</summary>
    public enum DeleteResult
    {
        Success = 0,
        Done = Success,
        DONE = Success,
        Delete = Success,
        DeletedOk = Success,
        Deleted = Success,
        NotFound = 1,
        InUse = 2,
        Error = 3
    }

    public enum AuthenticationStatus
    {
        Success = 0,
        ExpiredPassword = 1,
        Failed = 2,
        LockedOut = 3
    }

    public enum CounterInitialisationMode : short
    {
        CalendarYear = 0,
        FiscalYearStartedInN = 1,
        FiscalYearStartedInNPlus1 = 2
    }
}

namespace Accecia.Framework.Net.Core.Model.LDAP
{
    public class UserLdap
    {
        public string? Login { get; set; }
        public string? Name { get; set; }
        public string? FirstName { get; set; }
    }
}

namespace Accecia.Framework.Net.Core.Model
{
    /// <summary>A company as the public company register describes it.</summary>
    public class PAPICompanyResult
    {
        public string? Siren { get; set; }
        public string? NomComplet { get; set; }
        public string? NomRaisonSociale { get; set; }
        public PAPIEtablissement? Siege { get; set; }
    }

    public class PAPIEtablissement
    {
        public string? Siret { get; set; }
        public string? Adresse { get; set; }
        public string? CodePostal { get; set; }
        public string? LibelleCommune { get; set; }
    }
}
