/*
 * Holds one user's editable membership in a group for a company, and reports changes of its
 * IsInGroup flag to the parent user object.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BAppUserMembershipToEdit : ObservableObject
{
    [ObservableProperty]
    private int userId;
    [ObservableProperty]
    private int companyId;
    [ObservableProperty]
    private bool isInGroup;
    public required AppUserGroupToList UserGroup { get; set; }

    /// <summary>
    /// Back-reference to the parent used solely for change notification.
    /// </summary>
    public BAppUserToEdit? Parent { get; set; }

    /// <summary>
    /// Runs after the generated IsInGroup setter stores a new value; with no Parent set, the change
    /// notifies nothing further.
    /// </summary>
    partial void OnIsInGroupChanged(bool value)
    {
        Parent?.NotifyMembershipsCountChanged();
    }
}
