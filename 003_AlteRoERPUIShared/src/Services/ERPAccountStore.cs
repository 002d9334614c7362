using System;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.UI.Shared.Messages;
using AlteRo.ERP.UI.Shared.Model;


namespace AlteRo.ERP.UI.Shared.Services;

public partial class ERPAccountStore : AccountStoreBase<BAuthenticatedUser>
{
    // Coordenadas vigentes de la estación (una por sesión de captura)
    [ObservableProperty] private double? _lastLatitude;
    /// <summary>
    /// Each coordinate is a separate observable property, so listeners may see latitude updated
    /// before longitude; read them together only after both are set.
    /// </summary>
    [ObservableProperty] private double? _lastLongitude;
    [ObservableProperty] private double? _lastAccuracy;
    [ObservableProperty] private DateTime? _lastGeoTime;

    // Empresa vigente de la sesion (no se persiste: es por sesion)
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentCompanyId))]
    private AppCompanyToList? _currentCompany;

    // Ayudantes sobre la empresa (-1 si no hay)
    public int CurrentCompanyId => CurrentCompany?.Id ?? -1;

    /// <summary>
    /// Calls the base store constructor; no company is selected yet, so CurrentCompanyId starts at
    /// -1.
    /// </summary>
    public ERPAccountStore() : base() {}

    /// <summary>
    /// Determina si el usuario actual tiene el derecho requerido.
    /// </summary>
    public bool HasRequiredPermission(AccessRights? requiredRight)
    {
        //Si no se requiere un derecho especifico, siempre es permitido
        if (requiredRight == null || requiredRight == AccessRights.None) return true;

        // With no signed-in user the check fails, so a required right is never granted to an
        // anonymous session.
        return (CurrentUser?.HasPermission(requiredRight.Value) ?? false);
    }

    /// <summary>
    /// Cambia la empresa vigente de la sesion y LANZA el mensaje
    /// </summary>
    public void SwitchCompany(AppCompanyToList company)
    {
        //Si no se cambia de empresa nos salimos
        if (company == null || CurrentCompany?.Id == company.Id) return;
        // Assigning through the generated property raises change notification for CurrentCompanyId
        // and runs OnCurrentCompanyChanged.
        CurrentCompany = company;
    }

    /// <summary>
    ///  Se lanza siempre que cambie la empresa (login o switch), para recargar listados
    /// </summary>
    partial void OnCurrentCompanyChanged(AppCompanyToList? value)
    {
        // Clearing the company to null sends no message, so open lists keep their data until
        // another company is set.
        if (value != null)
        {
            //Lanza mensaje de empresa cambiada, para que cualquier listado se refresque
            WeakReferenceMessenger.Default.Send(new CompanyChangedMessage(value));
        }
    }
}
