/*
 * Issuer identity held as plain strings, including the capital, with a computed SIREN, a
 * multi-line address and a legal identity mention.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class CompanyInfo
{
    public required string RaisonSociale { get; set; }
    public string? NomCommercial { get; set; }
    public string? FormeJuridique { get; set; }
    public string? CapitalSocial { get; set; }
    public required string Siret { get; set; }
    public required string NumeroTvaIntra { get; set; }
    public string? NumeroRCS { get; set; }
    public string? CodeAPE { get; set; }
    public required string Adresse { get; set; }
    public string? ComplementAdresse { get; set; }
    public required string CodePostal { get; set; }
    public required string Ville { get; set; }
    public string CodePays { get; set; } = "FR";
    public required string Telephone { get; set; }
    public required string Email { get; set; }
    public string? SiteWeb { get; set; }
    public byte[]? Logo_Data { get; set; }
    public string? CouleurPrimaire { get; set; }

    /// <summary>
    /// Takes the first nine characters of the SIRET; a shorter value is returned unchanged, so
    /// Substring cannot go out of range.
    /// </summary>
    public string Siren => Siret.Length >= 9 ? Siret.Substring(0, 9) : Siret;

    public string AdresseComplete
    {
        get
        {
            // The complement line is inserted only when non-empty: "2 rue A", null, "69001",
            // "Lyon" gives "2 rue A\n69001 Lyon".
            return $"{Adresse}{(string.IsNullOrEmpty(ComplementAdresse) ? "" : "\n" + ComplementAdresse)}\n{CodePostal} {Ville}";
        }
    }

    /// <summary>
    /// Null without a legal form; otherwise the form, followed by the capital text as stored when
    /// present, e.g. "SAS – Capital : 10 000 €".
    /// </summary>
    public string? MentionLegaleIdentite
    {
        get
        {
            if (!string.IsNullOrEmpty(FormeJuridique))
                return $"{FormeJuridique}{(string.IsNullOrEmpty(CapitalSocial) ? "" : " – Capital : " + CapitalSocial)}";
            return null;
        }
    }
}
