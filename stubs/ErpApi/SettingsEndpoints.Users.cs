// Stand-in for the ERP API server: the settings routes for users, user groups, passwords and the LDAP look-up.
using System.Security.Cryptography;
using System.Text.Json;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.LDAP;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;

namespace AlteRo.ERP.Api;

public static partial class SettingsEndpoints
{
    private const int MinPasswordLength = 6;

    private static void MapUsers(WebApplication app)
    {
        // A company id of 0 lists every user; otherwise the users with a group in that company.
        app.MapPost("/usercontroller/userssearch", (UserSearchRequest request, Store store) =>
        {
            var inCompany = Members(store).Where(m => m.CompanyId == request.CompanyId).Select(m => m.UserId).ToHashSet();
            return ErpApiServer.Page<UserSearchResponse, AppUserToList>(request,
                store.Of<AppUserToEdit>().All()
                    .Where(u => (request.CompanyId <= 0 || inCompany.Contains(u.Id!.Value)) && (request.IsActive == null || u.IsActive == request.IsActive))
                    .Select(UserToList).OrderBy(u => u.LastName).ThenBy(u => u.FirstName),
                u => [u.UserName, u.FirstName, u.LastName]);
        });

        app.MapGet("/usercontroller/usergetforedit", (int userId, Store store) =>
        {
            var user = store.Of<AppUserToEdit>().Get(userId);
            if (user == null) return ErpApiServer.NotFound("Utilisateur introuvable.");
            var members = Members(store);
            user.UserMemberships = (from c in store.Of<AppCompanyToEdit>().All()
                                    from g in store.Of<AppUserGroupToEdit>().All()
                                    select new AppUserMembershipToEdit
                                    {
                                        UserId = userId, CompanyId = c.Id!.Value, UserGroup = GroupToList(g),
                                        IsInGroup = members.Contains(new Membership(userId, c.Id!.Value, g.Id!.Value))
                                    }).ToList();
            return Results.Ok(user);
        });

        // The memberships travel with the user and are stored apart; a new user has no password until one is set.
        app.MapPost("/usercontroller/useredit", (AppUserToEdit user, Store store) =>
        {
            user.UserName = user.UserName?.Trim();
            if (string.IsNullOrEmpty(user.UserName)) return ErpApiServer.BadRequest("L'identifiant est obligatoire.");
            if (Any<AppUserToEdit>(store, u => u.Id != user.Id && string.Equals(u.UserName, user.UserName, StringComparison.OrdinalIgnoreCase)))
                return ErpApiServer.BadRequest("Cet identifiant est déjà utilisé.");
            if (user.Id > 0 && store.Of<AppUserToEdit>().Get(user.Id.Value) == null) return ErpApiServer.NotFound("Utilisateur introuvable.");
            var memberships = user.UserMemberships ?? [];
            user.UserMemberships = null;
            if (user.LockedOutTS == null) user.LoginFailedAttempts = 0;
            int id = store.Of<AppUserToEdit>().Save(user);
            ApplyMemberships(store, memberships.Select(m => (new Membership(id, m.CompanyId, m.UserGroup.Id), m.IsInGroup)));
            return Results.Ok(id);
        });

        // Refused for the signed-in user and for a user a quote or an intervention names.
        app.MapPost("/usercontroller/userdelete", (DeleteRequest request, Store store, HttpContext ctx) =>
        {
            int id = request.Id;
            if (store.Of<AppUserToEdit>().Get(id) == null) return Results.Ok(DeleteResult.NotFound);
            if (id == Security.CurrentSession(ctx).UserId
                || Any<DevisToEdit>(store, d => d.UserId == id || d.SellerUserId == id)
                || Any<InterventionToEdit>(store, i => i.ResponsableUserId == id || (i.SelectedUserIds ?? []).Contains(id)))
                return Results.Ok(DeleteResult.InUse);
            store.Of<AppUserToEdit>().Delete(id);
            lock (store.Memberships) store.Memberships.RemoveAll(m => m.UserId == id);
            store.PasswordHashes.TryRemove(id, out _);
            foreach (var session in store.Sessions.Where(s => s.Value.UserId == id)) store.Sessions.TryRemove(session.Key, out _);
            return Results.Ok(DeleteResult.Success);
        });

        app.MapGet("/usercontroller/usergetrights", (int userId, int companyId, Store store) =>
            store.Of<AppUserToEdit>().Get(userId) == null
                ? ErpApiServer.NotFound("Utilisateur introuvable.")
                : Results.Ok(Security.Rights(store, userId, companyId)));

        // The directory stand-in: the accounts the store holds, by login or name.
        app.MapPost("/usercontroller/user/ldapuserssearch", (LdapUsersSearchRequest request, Store store) =>
            ErpApiServer.Page<LdapUsersSearchResponse, UserLdap>(request,
                store.Of<AppUserToEdit>().All().Where(u => request.IsActive == null || u.IsActive == request.IsActive)
                    .Select(u => new UserLdap { Login = u.UserName, Name = u.LastName, FirstName = u.FirstName }).OrderBy(u => u.Login),
                u => [u.Login, u.Name, u.FirstName]).Items);

        // Checks the old password; the new one ends the expired-password state of the user and of this session.
        app.MapPost("/usercontroller/currentuserupdatepassword", (UpdatePasswordRequest request, Store store, HttpContext ctx) =>
        {
            var session = Security.CurrentSession(ctx);
            var user = store.Of<AppUserToEdit>().Get(session.UserId);
            if (user == null) return ErpApiServer.NotFound("Utilisateur introuvable.");
            string? oldPassword = Decrypt(store, request.OldPassword), newPassword = Decrypt(store, request.NewPassword);
            if (oldPassword == null || store.PasswordHashes.GetValueOrDefault(session.UserId) != Store.HashPassword(oldPassword))
                return ErpApiServer.BadRequest("Ancien mot de passe incorrect.");
            if (newPassword == null || newPassword.Trim().Length < MinPasswordLength || newPassword == oldPassword)
                return ErpApiServer.BadRequest($"Le nouveau mot de passe doit compter au moins {MinPasswordLength} caractères et différer de l'ancien.");
            store.PasswordHashes[session.UserId] = Store.HashPassword(newPassword);
            user.MustChangePassword = false;
            store.Of<AppUserToEdit>().Save(user);
            session.MustChangePassword = false;
            return Results.Ok(true);
        });

        // A temporary password, to be changed at the next sign-in; the reset also unlocks the account.
        app.MapPost("/usercontroller/resetpasswordforuser", (ResetPasswordRequest request, Store store) =>
        {
            var user = store.Of<AppUserToEdit>().Get(request.UserId);
            if (user == null) return ErpApiServer.NotFound("Utilisateur introuvable.");
            string? password = Decrypt(store, request.TempPassword);
            if (password == null || password.Trim().Length < MinPasswordLength)
                return ErpApiServer.BadRequest($"Le mot de passe provisoire doit compter au moins {MinPasswordLength} caractères.");
            store.PasswordHashes[user.Id!.Value] = Store.HashPassword(password);
            user.MustChangePassword = true;
            user.LockedOutTS = null;
            user.LoginFailedAttempts = 0;
            store.Of<AppUserToEdit>().Save(user);
            return Results.Ok(true);
        });
    }

    private static void MapUserGroups(WebApplication app)
    {
        app.MapPost("/usergroup/usergroupssearch", (UserGroupSearchRequest request, Store store) =>
            ErpApiServer.Page<UserGroupSearchResponse, AppUserGroupToList>(request,
                store.Of<AppUserGroupToEdit>().All().Where(g => request.IsActive == null || g.IsActive == request.IsActive).Select(GroupToList).OrderBy(g => g.Name),
                g => [g.Name, g.Description]));

        app.MapGet("/usergroup/usergroupgetforedit", (int userGroupId, Store store) =>
        {
            var group = store.Of<AppUserGroupToEdit>().Get(userGroupId);
            if (group == null) return ErpApiServer.NotFound("Groupe introuvable.");
            var members = Members(store);
            group.UserGroupMemberships = (from u in store.Of<AppUserToEdit>().All()
                                          from c in store.Of<AppCompanyToEdit>().All()
                                          select new AppUserGroupMembershipToEdit
                                          {
                                              User = UserToList(u), CompanyId = c.Id!.Value, UserGroupId = userGroupId,
                                              IsInGroup = members.Contains(new Membership(u.Id!.Value, c.Id!.Value, userGroupId))
                                          }).ToList();
            return Results.Ok(group);
        });

        app.MapPost("/usergroup/usergroupedit", (AppUserGroupToEdit group, Store store) =>
        {
            group.Name = group.Name?.Trim();
            if (string.IsNullOrEmpty(group.Name)) return ErpApiServer.BadRequest("Le nom du groupe est obligatoire.");
            if (Any<AppUserGroupToEdit>(store, g => g.Id != group.Id && string.Equals(g.Name, group.Name, StringComparison.OrdinalIgnoreCase)))
                return ErpApiServer.BadRequest("Un groupe porte déjà ce nom.");
            if (group.Id > 0 && store.Of<AppUserGroupToEdit>().Get(group.Id.Value) == null) return ErpApiServer.NotFound("Groupe introuvable.");
            var memberships = group.UserGroupMemberships ?? [];
            group.UserGroupMemberships = null;
            int id = store.Of<AppUserGroupToEdit>().Save(group);
            ApplyMemberships(store, memberships.Select(m => (new Membership(m.User.Id, m.CompanyId, id), m.IsInGroup)));
            return Results.Ok(id);
        });

        app.MapPost("/usergroup/usergroupdelete", (DeleteRequest request, Store store) =>
        {
            if (store.Of<AppUserGroupToEdit>().Get(request.Id) == null) return Results.Ok(DeleteResult.NotFound);
            if (Members(store).Any(m => m.GroupId == request.Id)) return Results.Ok(DeleteResult.InUse);
            store.Of<AppUserGroupToEdit>().Delete(request.Id);
            return Results.Ok(DeleteResult.Success);
        });
    }

    private static List<Membership> Members(Store store)
    {
        lock (store.Memberships) return store.Memberships.ToList();
    }

    /// <summary>Sets each listed cell of a membership grid to its IsInGroup value; cells naming an unknown user, company or group are skipped.</summary>
    private static void ApplyMemberships(Store store, IEnumerable<(Membership Cell, bool IsInGroup)> cells)
    {
        var users = store.Of<AppUserToEdit>().All().Select(u => u.Id!.Value).ToHashSet();
        var companies = store.Of<AppCompanyToEdit>().All().Select(c => c.Id!.Value).ToHashSet();
        var groups = store.Of<AppUserGroupToEdit>().All().Select(g => g.Id!.Value).ToHashSet();
        lock (store.Memberships)
            foreach (var (cell, isInGroup) in cells.Where(c => users.Contains(c.Cell.UserId) && companies.Contains(c.Cell.CompanyId) && groups.Contains(c.Cell.GroupId)))
            {
                store.Memberships.RemoveAll(m => m == cell);
                if (isInGroup) store.Memberships.Add(cell);
            }
    }

    private static AppUserToList UserToList(AppUserToEdit u)
        => new() { Id = u.Id!.Value, UserName = u.UserName, FirstName = u.FirstName, LastName = u.LastName, IsActive = u.IsActive };

    private static AppUserGroupToList GroupToList(AppUserGroupToEdit g)
        => new() { Id = g.Id!.Value, Name = g.Name, Description = g.Description, IsActive = g.IsActive };

    /// <summary>A password sent encrypted with the public key of getrsakey; null when it cannot be read.</summary>
    private static string? Decrypt(Store store, string? cipher)
    {
        if (string.IsNullOrEmpty(cipher)) return null;
        try { return RSAHelper.Decrypt<string>(store.Rsa, cipher); }
        catch (Exception ex) when (ex is CryptographicException or FormatException or JsonException) { return null; }
    }
}
