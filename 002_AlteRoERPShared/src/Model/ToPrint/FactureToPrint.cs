/*
 * Print model for an invoice or a down-payment invoice. Beyond the base document fields it holds
 * references, bank and payment data, the related deal documents and default legal texts. For the
 * header it derives a customer name and address, taking the address from the free-text
 * EntityEntete block with any line that repeats the client name removed, and falling back to the
 * Client address.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class FactureToPrint : DocumentPrintBase
{
    /// <summary>
    /// The title depends only on IsDownPayment.
    /// </summary>
    public override string DocumentTitle => IsDownPayment ? "FACTURE d'ACOMPTE" : "FACTURE";

    public int? Id { get; set; }
    public int CompanyId { get; set; }
    public Guid? EbpId { get; set; }
    /// <summary>
    /// Alias over the base Date; both names read and write the same value.
    /// </summary>
    public DateTime DateDocument 
    { 
        get => Date; 
        set => Date = value; 
    }

    public DateTime? DateEcheance { get; set; }
    public int? EntityId { get; set; }
    public string? EntityEntete { get; set; }
    /// <summary>
    /// Null when Client is null.
    /// </summary>
    public string? EntityEntete_Name => Client?.IntituleComplet ?? Client?.RaisonSociale;
    /// <summary>
    /// With no header text the client address is used. Otherwise the block is split on any newline
    /// style, each line is trimmed, and blank lines are dropped before the client name lines are
    /// removed.
    /// </summary>
    public string? EntityEntete_Address
    {
        get
        {
            if (string.IsNullOrWhiteSpace(EntityEntete))
                return Client?.AdresseComplete;

            var lines = EntityEntete
                .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim())
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .ToList();

            var clientName = EntityEntete_Name;
            if (!string.IsNullOrWhiteSpace(clientName))
            {
                // Normaliser le nom du client pour comparaison
                var cleanClientName = clientName.Trim().ToLowerInvariant();
                var separators = new[] { ' ', '-', '\'', ',' };
                var clientNameWords = cleanClientName.Split(separators, StringSplitOptions.RemoveEmptyEntries)
                    .OrderBy(w => w)
                    .ToList();

                lines = lines.Where(line => 
                {
                    var cleanLine = line.ToLowerInvariant();
                    
                    // Comparaison exacte après normalisation simple
                    if (cleanLine == cleanClientName) return false;
                    
                    // Comparaison par mots (ignorer l'ordre et la ponctuation)
                    var currentLineWords = cleanLine.Split(separators, StringSplitOptions.RemoveEmptyEntries)
                        .OrderBy(w => w)
                        .ToList();
                    
                    if (clientNameWords.SequenceEqual(currentLineWords)) return false;
                    
                    return true;
                }).ToList();
            }

            // If every line matched the client name, fall back to the client address instead of
            // returning an empty string.
            if (lines.Count > 0)
                return string.Join("\n", lines);

            return Client?.AdresseComplete;
        }
    }
    public ClientInfoToPrint? ClientLivre { get; set; }

    public string? ReferenceCommande { get; set; }
    public string? ReferenceContrat { get; set; }
    public string? NumeroBonLivraison { get; set; }
    public string? ReferenceProjet { get; set; }

    public int? ContractId { get; set; }
    public int? DealId { get; set; }
    public int? ExportId { get; set; }

    public string? Iban { get; set; }
    public string? Bic { get; set; }
    public string? NomBanque { get; set; }
    public string? ConditionsReglement { get; set; }

    public string CodeTypeFacture { get; set; } = "380";
    public string ModePaiement { get; set; } = "Virement";
    /// <summary>
    /// Defaults to 2, the value DealDocumentSituation labels "Facture".
    /// </summary>
    public short DocumentType { get; set; } = 2;
    public AlteRo.ERP.Shared.Enums.StatutFacture Statut { get; set; }
    public bool IsDownPayment { get; set; }

    /// <summary>
    /// Starts as an empty list, so renderers can iterate it without a null check.
    /// </summary>
    public List<DealDocumentSituation> SituationDocuments { get; set; } = new();

    /// <summary>
    /// Default legal sentences; each can be replaced per document.
    /// </summary>
    public string EscompteSiPaiementAnticipe { get; set; } = "Pas d'escompte pour paiement anticipé.";
    public string PenalitesRetard { get; set; } = "En cas de retard de paiement, des pénalités de retard au taux de 3 fois le taux d'intérêt légal seront appliquées (Art. L441-10 C. com.).";
    public string IndemniteRecouvrement { get; set; } = "Indemnité forfaitaire de recouvrement : 40 € (Art. L441-10 C. com.).";
}
