using Accecia.Framework.Net.Core.Model.DTO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

/// <summary>
/// Editable membership of a user to a user group for a specific company.
/// </summary>
public partial class BAppUserGroupMembershipToEdit : ObservableObject
{
    /// <summary>
    /// The user shown is identified by this company and group pair; IsInGroup is the editable flag.
    /// </summary>
    [ObservableProperty]
    private AppUserToList user;
    [ObservableProperty]
    private int companyId;
    [ObservableProperty]
    private int userGroupId;
    [ObservableProperty]
    private bool isInGroup;
}
