/*
 * User account record with login identity, optional password hash, names, active flag, lockout
 * timestamp and failed login counter. Email and UserName are declared non-null yet start as null
 * until assigned.
 */
namespace AlteRo.ERP.Shared.Model;

public class User
{
    public int Id { get; set; }
    public string Email { get; set; } = null!;
    public string UserName { get; set; } = null!;
    public string? SecurityIdentifier { get; set; }
    public string? PasswordHash { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTimeOffset? LockedOutTs { get; set; }
    public short LoginFailedAttempts { get; set; }
}
