/*
 * Holds an editable user group with its name, description, active flag, right categories and
 * optional per-company memberships, each exposed as a change-notifying property generated by the
 * toolkit.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BAppUserGroupToEdit : BObjectWithId
{
    [ObservableProperty]
    private string name;
    [ObservableProperty]
    private string description;
    [ObservableProperty]
    private List<RightCategoryToEdit> rightCategories;
    [ObservableProperty]
    private bool isActive;
    [ObservableProperty]
    private List<BAppUserGroupMembershipToEdit>? userGroupMemberships;
}
