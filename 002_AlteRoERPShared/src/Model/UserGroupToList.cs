/*
 * List row for a user group, with its active state and a stored member count.
 */
namespace AlteRo.ERP.Shared.Model;

public class UserGroupToList
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public int MemberCount { get; set; }
}
