using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using Accecia.Framework.Net.UI.WPF.Services;
using AlteRo.ERP.UI.Desktop.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
public abstract class ERPViewModelBase : DesktopViewModelBase
{
    // Déjà fait pour la hiérarchie WPF, mais on peut forcer le cast ici
    private ErpUIService? _erpUi;
    /// <summary>
    /// Cached on first use. The cast throws if the injected service is not an ErpUIService.
    /// </summary>
    public new ErpUIService UI => _erpUi ??= (ErpUIService)base.UI;
    protected ERPViewModelBase(IAppLogger appLogger, IDesktopUIService uiService)
        : base(appLogger, uiService) { }

    /// <summary>
    /// Left empty on purpose, so the base refresh does not run for this hierarchy.
    /// </summary>
    protected override void RefreshCommandsState()
    {
        // Actuellement, nous utilisons CommunityToolkit.Mvvm [RelayCommand],
        // qui gère automatiquement le rafraîchissement via 'NotifyCanExecuteChanged'.
        // Cette méthode est conservée pour l'extensibilité du framework.
    }

    /// <summary>
    /// Returns true only on success. On failure, Status is always set, and the user is notified
    /// before false is returned.
    /// </summary>
    protected virtual bool HandleApiResult<T>(ApiResult<T> result)
    {
        if (result.IsSuccess) return true;

        // Affichage systématique dans la barre de notification du ERPViewModelBase (Fenêtres) <=> Dialog
        Status = result.ErrorMessage ?? "Une erreur inconnue est survenue.";

        switch (result.StatusCode)
        {
            // 401, 403 and 400 show fixed messages and interrupt. The server's ErrorMessage stays
            // only in Status.
            case 401:
                NotifyError("Session expirée !", null, interrupt: true);
                break;

            case 403:
                NotifyError("Accès refusé !", null, interrupt: true);
                break;

            case 400:
                // Only the 400 case passes MessageToken, so its notification goes to that token's
                // target.
                NotifyError("Données non valides !", MessageToken, interrupt: true);
                break;

            default:
                // Pour toutes les autres erreurs (404, 500, 503)
                Notify(Status);
                break;
        }

        return false;
    }
}
}
