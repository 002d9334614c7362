using Accecia.Framework.Net.Core.Logging;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// Modèle de vue responsable des ouvertures de dialogues sur demande de confirmation. Ajoute un titre, un sous-titre, des icônes et des boutons "oui ou non" par défaut.
    /// </summary>
    public class ConfirmViewModel : ERPValidationDialogViewModel<object>
    {
        /// <summary>
        /// Sets yes/no defaults. Callers may overwrite them after construction, because these are
        /// plain property assignments.
        /// </summary>
        public ConfirmViewModel(IAppLogger logger)
            : base(logger)
        {
            Title = Tok("Confirmation");
            Subtitle = Tok("Étape supplémentaire permettant d'éviter les potentielles erreurs !");

            // The validation and cancellation labels are literal strings, while Title and Subtitle
            // go through Tok.
            IsYesNoQuestion = true;
            LabelForValidation = "Oui";
            LabelForCancellation = "Non";
            IconKey = "ProgressQuestion";
            IconCancellationKey = "Close";
        }
    }
}
