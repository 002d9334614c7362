/*
 * Describes one navigation menu entry: its header text, icon key, the command it runs, and an
 * optional access right that defaults to null when the constructor is given none.
 */
using CommunityToolkit.Mvvm.Input;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.UI.Desktop.View.Controls
{
    public class NavMenuItemModel
    {
        public string Header { get; set; } = string.Empty;
        /// <summary>
        /// This is the only property fixed at construction; the others keep public setters and can
        /// change later.
        /// </summary>
        public string IconKey { get; }

        // Utiliser IRelayCommand plutôt que ICommand
        public IRelayCommand Command { get; set; }

        public AccessRights? RequiredPermission { get; set; }

        public NavMenuItemModel(string header, string iconKey, IRelayCommand command, AccessRights? permission = null)
        {
            Header = header;
            IconKey = iconKey;
            Command = command;
            RequiredPermission = permission;
        }
    }
}
