/*
 * Print model for a devis, adding ids and headers for the contracting, billed and delivery
 * entities, commercial notes, payment and bank data, and author and seller names.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class DevisToPrint : DocumentPrintBase
{
    public override string DocumentTitle => "DEVIS";

    public int? Id { get; set; }
    public int CompanyId { get; set; }
    /// <summary>
    /// Alias over the base Date, so reading or writing either touches the same value.
    /// </summary>
    public DateTime DateDevis
    {
        get => Date;
        set => Date = value;
    }
    public DateTime? DateValidite { get; set; }

    // Contractant
    public int? EntityId_Contractant { get; set; }
    public string? EntityEntete_Contractant { get; set; }

    // Facture
    public int? EntityId_Facture { get; set; }
    public string? EntityEntete_Facture { get; set; }
    public ClientInfoToPrint? ClientFacture { get; set; }

    // Livraison
    public int? EntityId_Livraison { get; set; }
    public string? EntityEntete_Livraison { get; set; }
    public int? AddressId_Livraison { get; set; }
    public ClientInfoToPrint? ClientLivraison { get; set; }

    // Commercial
    public string? Objet { get; set; }
    public string? NotePublique { get; set; }
    public string? CommentaireProduction { get; set; }

    // Paiement
    public short DocumentType { get; set; } = 1;
    public int? PaymentModeId { get; set; }
    public string? ModePaiement { get; set; }
    public int? RibId { get; set; }
    public string? Iban { get; set; }
    public string? Bic { get; set; }
    public string? NomBanque { get; set; }

    // Commercial
    public int? UserId { get; set; }
    public string? UserFirstName { get; set; }
    public string? UserLastName { get; set; }
    /// <summary>
    /// Null parts concatenate as empty strings and Trim removes the stray space, so two null names
    /// give an empty string rather than null.
    /// </summary>
    public string? UserFullName => (UserFirstName + " " + UserLastName).Trim();
    public int? SellerUserId { get; set; }
    public string? SellerFirstName { get; set; }
    public string? SellerLastName { get; set; }
    /// <summary>
    /// Same rule as UserFullName: a missing first or last name leaves no leading or trailing space.
    /// </summary>
    public string? SellerFullName => (SellerFirstName + " " + SellerLastName).Trim();
}
