/*
 * Customer block printed on documents: identity, legal identifiers, up to four address lines and
 * contact data, plus two computed strings that lay out the address and the full name for display.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class ClientInfoToPrint
{
    public required string RaisonSociale { get; set; }
    public string? FormeJuridique { get; set; }
    public bool IsParticulier { get; set; }
    public string? CodeClient { get; set; }
    public string? Siret { get; set; }

    public string? VatNumber { get; set; }
    public string? CodeComptable { get; set; }
    public string? CodeGLN { get; set; }
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? Address3 { get; set; }
    public string? Address4 { get; set; }
    public required string ZipCode { get; set; }
    public required string City { get; set; }
    public string CodePays { get; set; } = "FR";
    public string? NomContact { get; set; }
    public string? Email { get; set; }
    public string? Telephone { get; set; }
    public string? ReferenceBonCommande { get; set; }
    public string? ReferenceContrat { get; set; }

    /// <summary>
    /// Keeps Address1 to Address4 when non-empty, then appends a "zip city" line and joins with
    /// newlines. The final filter also drops whitespace-only lines, including " " when ZipCode and
    /// City are both empty. Example: Address1 "1 rue A", others null, ZipCode "75001", City "Paris"
    /// gives "1 rue A\n75001 Paris".
    /// </summary>
    public string AdresseComplete
    {
        get
        {
            var lignes = new List<string>();
            if (!string.IsNullOrEmpty(Address1)) lignes.Add(Address1);
            if (!string.IsNullOrEmpty(Address2)) lignes.Add(Address2);
            if (!string.IsNullOrEmpty(Address3)) lignes.Add(Address3);
            if (!string.IsNullOrEmpty(Address4)) lignes.Add(Address4);
            lignes.Add($"{ZipCode} {City}");
            return string.Join("\n", lignes.Where(l => !string.IsNullOrWhiteSpace(l)));
        }
    }

    /// <summary>
    /// Appends the legal form in parentheses when set, so "Acme" with "SARL" gives "Acme (SARL)";
    /// otherwise the bare name.
    /// </summary>
    public string IntituleComplet
    {
        get
        {
            if (!string.IsNullOrEmpty(FormeJuridique))
                return $"{RaisonSociale} ({FormeJuridique})";
            return RaisonSociale;
        }
    }
}
