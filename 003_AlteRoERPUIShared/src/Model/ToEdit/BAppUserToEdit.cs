/*
 * Holds an editable application user whose membership list drives a computed count of checked
 * memberships, which is null when the list is null and, for example, 2 when two of three
 * memberships are checked. Assigning the list links each membership back to this user, so later
 * IsInGroup toggles refresh the count.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BAppUserToEdit: BObjectWithId
{
    [ObservableProperty]
    private string firstName;
    [ObservableProperty]
    private string lastName;
    [ObservableProperty]
    private string email;
    [ObservableProperty]
    private string securityIdentifier;
    [ObservableProperty]
    private string userName;
    [ObservableProperty]
    private bool isActive = true;
    [ObservableProperty]
    private DateTime? lockedOutTS;
    [ObservableProperty]
    private int loginFailedAttempts;
    [ObservableProperty]
    private bool mustChangePassword;
    [ObservableProperty]
    private List<BAppUserMembershipToEdit>? userMemberships;

    /// <summary>
    /// Number of memberships currently checked.
    /// </summary>
    public int? UserMembershipsCheckedCount =>
        UserMemberships?.Count(o => o.IsInGroup);

    /// <summary>
    /// Raises PropertyChanged for the computed count, which has no backing field and so is not
    /// notified by any generated setter.
    /// </summary>
    public void NotifyMembershipsCountChanged()
    {
        OnPropertyChanged(nameof(UserMembershipsCheckedCount));
    }

    /// <summary>
    /// Runs after a new list is assigned; memberships added to the same list afterwards get no
    /// Parent.
    /// </summary>
    partial void OnUserMembershipsChanged(List<BAppUserMembershipToEdit>? value)
    {
        if (value != null)
            foreach (var m in value)
                m.Parent = this;
        OnPropertyChanged(nameof(UserMembershipsCheckedCount));
    }
}
