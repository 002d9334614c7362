/*
 * Print model for an avoir, adding to the shared DocumentPrintBase fields a reference to the
 * original invoice with its date, an optional reason, bank details and default payment-term texts.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class AvoirToPrint : DocumentPrintBase
{
    public override string DocumentTitle => "AVOIR";

    // Spécifique à l'avoir
    public required string NumeroFactureOrigine { get; set; }
    public DateTime DateFactureOrigine { get; set; }
    public string? MotifAvoir { get; set; }

    // Coordonnées bancaires pour le remboursement
    public string? Iban { get; set; }
    public string? Bic { get; set; }
    public string? NomBanque { get; set; }

    // Conditions de remboursement
    public string? ConditionsRemboursement { get; set; }

    /// <summary>
    /// Defaults to the string "30"; callers overwrite it when another value must print.
    /// </summary>
    public string ModePaiement { get; set; } = "30";
    /// <summary>
    /// Default legal notices printed as whole sentences; assigning the property replaces the full
    /// text.
    /// </summary>
    public string PenalitesRetard { get; set; } = "En cas de retard de paiement, des pénalités de retard au taux de 3 fois le taux d'intérêt légal seront appliquées (Art. L441-10 C. com.).";
    public string IndemniteRecouvrement { get; set; } = "Indemnité forfaitaire de recouvrement : 40 € (Art. L441-10 C. com.).";
}
