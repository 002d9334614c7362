/*
 * Models one intervention row on a planning screen as an observable object, where each private
 * field becomes a change-notifying property generated by the MVVM toolkit. Two computed properties
 * build on the stored fields: a comma-joined list of assigned user names, and a completion flag
 * read from the intervention date and A_Finir. Setting that flag writes the date and A_Finir back,
 * so bound views see all three change together.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToPlan
{
    public partial class BInterventionToPlan : BObjectWithId
    {
        [ObservableProperty]
        private bool isActive;

        [ObservableProperty]
        private DealToList deal;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SelectedUsers_Display))]
        private List<InterventionUserToList> selectedUsers;

        [ObservableProperty]
        private InterventionUserToList responsableUser;

        [ObservableProperty]
        private DateOnly? date_Planifiee_Debut;

        [ObservableProperty]
        private DateOnly? date_Planifiee_Fin;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Intervention_Terminee))]
        private DateOnly? date_Intervention;

        [ObservableProperty]
        private int? temps_Passe;

        [ObservableProperty]
        private decimal? kilometrage;

        [ObservableProperty]
        private string observations;

        [ObservableProperty]
        private string a_Faire;

        [ObservableProperty]
        private bool intervention_Facturee;

        [ObservableProperty]
        private bool a_Finir;

        [ObservableProperty]
        private TimeOnly? heure_Debut;

        [ObservableProperty]
        private TimeOnly? heure_Fin;

        public string SelectedUsers_Display
        {
            get
            {
                var usersDisplay = string.Empty;
                if (SelectedUsers != null)
                {
                    // For users "Ana Roy" and "Luc Bel" the loop builds "Ana Roy,Luc Bel," and the
                    // trim gives "Ana Roy,Luc Bel"; a null or empty list yields an empty string.
                    foreach (var i in SelectedUsers)
                    {
                        usersDisplay = usersDisplay + i.FullName + ",";
                    }
                    usersDisplay = usersDisplay.TrimEnd(',');
                }
                return usersDisplay;
            }
        }
        public bool Intervention_Terminee
        {
            get
            {
                // Done means a date is recorded and the row is not flagged as still to finish.
                if (Date_Intervention != null
                && !A_Finir)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    // An existing date is kept; only a missing one becomes today's local date.
                    if (!Date_Intervention.HasValue)
                    {
                        Date_Intervention = DateOnly.FromDateTime(DateTime.Now);
                    }
                    if (A_Finir) { A_Finir = false; }
                }
                else
                {
                    // Unchecking keeps the date and sets A_Finir so the getter turns false; with
                    // no date the row already reads unfinished, so nothing changes.
                    if (Date_Intervention != null && !A_Finir)
                    {
                        A_Finir = true;
                    }
                }
                // Raised explicitly because a change to A_Finir alone does not notify
                // Intervention_Terminee.
                OnPropertyChanged(nameof(Date_Intervention));
                OnPropertyChanged(nameof(Intervention_Terminee));
            }
        }
    }
}
