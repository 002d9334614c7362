using Accecia.Framework.Net.UI.Core.Model;

using CommunityToolkit.Mvvm.ComponentModel;

using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BInterventionToEdit : BObjectWithId
{
    #region Properties

    [ObservableProperty]
    private bool isActive;

    [ObservableProperty]
    private DealToList? deal;

    /// <summary>
    /// ID de l'utilisateur responsable
    /// </summary>
    private int? responsableUserId;

    /// <summary>
    /// Liste des IDs des utilisateurs sélectionnés
    /// </summary>
    [ObservableProperty]
    private List<int>? selectedUserIds;

    /// <summary>
    /// Spécifie la date et heure à laquelle l’intervention doit être exécutée.
    /// </summary>
    [ObservableProperty]
    private DateOnly? date_Planifiee_Debut;

    /// <summary>
    /// Spécifie la date et heure à laquelle la fin de l’intervention est prévue.
    /// </summary>
    [ObservableProperty]
    private DateOnly? date_Planifiee_Fin;

    /// <summary>
    /// Spécifie la date et heure à laquelle l’intervention a été exécutée.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Intervention_Terminee))]
    private DateOnly? date_Intervention;

    /// <summary>
    /// Permet de décrire le temps passé à l’exécution de l’intervention en minutes.
    /// </summary>
    [ObservableProperty]
    private int? temps_Passe;

    /// <summary>
    /// Spécifie le kilométrage du véhicule utilisé pour l’exécution de l’intervention.
    /// </summary>
    [ObservableProperty]
    private decimal? kilometrage;

    /// <summary>
    /// Permet de saisir les observations liées à l’exécution de l’intervention.
    /// </summary>
    [ObservableProperty]
    private string? observations;

    /// <summary>
    /// Permet de saisir les tâches à exécuter non encore réeffectuées.
    /// </summary>
    [ObservableProperty]
    private string? a_Faire;

    /// <summary>
    /// Indique si l’intervention a été facturée.
    /// True : OUI
    /// False : Non
    /// </summary>
    [ObservableProperty]
    private bool intervention_Facturee;

    /// <summary>
    /// permet de spécifier si l’intervention est terminée
    /// True : OUI (date_intervention = DateHeure.de.l.opération)
    /// False : NON -> Saisie de :
    /// - Temps_Passe
    /// - Kilometrage
    /// - Observations
    /// - A_faire
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Intervention_Terminee))]
    private bool a_Finir;

    /// <summary>
    /// Spécifie l’heure de début de l’intervention
    /// </summary>
    [ObservableProperty]
    private TimeOnly? heure_Debut;

    /// <summary>
    /// Spécifie l’heure de fin de l’intervention
    /// </summary>
    [ObservableProperty]
    private TimeOnly? heure_Fin;

    [ObservableProperty]
    private int? devisId;

    [ObservableProperty]
    private string? numDevis;

    [ObservableProperty]
    private short? etatDevis;

    [ObservableProperty]
    private int? factureId;

    [ObservableProperty]
    private string? numFacture;

    [ObservableProperty]
    private short? etatFacture;

    /// <summary>
    /// Spécifie une facturation vers le Cloud.
    /// True : Facture Cloud
    /// False : Facture Client Travaux Neufs
    /// </summary>
    [ObservableProperty]
    private bool facture_Attente;

    #endregion 

    #region Observable Properties

    /// <summary>
    /// Written by hand because the backing field has no ObservableProperty attribute, so setting it
    /// always raises the notification, even when the value is unchanged.
    /// </summary>
    public int? ResponsableUserId
    {
        get => responsableUserId;
        set
        {
            responsableUserId = value;
            OnPropertyChanged(nameof(ResponsableUserId));
        }
    }

    /// <summary>
    /// Computed from Date_Intervention and A_Finir. Both fields notify Intervention_Terminee when
    /// they change, so bindings stay in step.
    /// </summary>
    public bool Intervention_Terminee
    {
        get
        {
            // Finished only when a date is set and nothing is left to finish. A date with A_Finir
            // true counts as unfinished.
            if (Date_Intervention.HasValue && !A_Finir)
                return true;
            else
                return false;
        }
        set
        {
            if (value)
            {
                // Checking the box keeps any existing date and only fills today's date from the
                // local clock when none is set.
                if (!Date_Intervention.HasValue)
                    Date_Intervention = DateOnly.FromDateTime(DateTime.Now);

                // Clearing A_Finir is required, because the getter would otherwise still return
                // false after checking.
                if (A_Finir)
                    A_Finir = false;
            }
            else if (Date_Intervention.HasValue && !A_Finir)
                A_Finir = true;

            // Raised unconditionally so bindings refresh even when neither backing value changed,
            // for example when the box is checked on an already finished intervention.
            OnPropertyChanged(nameof(Date_Intervention));
            OnPropertyChanged(nameof(Intervention_Terminee));
        }
    }

    #endregion
}
