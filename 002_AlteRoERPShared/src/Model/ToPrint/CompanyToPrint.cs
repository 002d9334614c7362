/*
 * Issuer block printed on documents, with registration, decennial insurance and branding data. It
 * derives a SIREN, an RCS number, the full address and a legal identity mention from its stored
 * fields; unlike CompanyInfo the capital is numeric and formatted here.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class CompanyToPrint
{
    public required string RaisonSociale { get; set; }
    public string? NomCommercial { get; set; }
    public string? FormeJuridique { get; set; }
    public decimal? CapitalSocial { get; set; }
    public required string Siret { get; set; }
    public required string NumeroTvaIntra { get; set; }
    public string? CodeAPE { get; set; }
    public string? RcsVille { get; set; }
    public string? RmNumero { get; set; }
    public required string Adresse { get; set; }
    public string? ComplementAdresse { get; set; }
    public required string CodePostal { get; set; }
    public required string Ville { get; set; }
    public string CodePays { get; set; } = "FR";
    public required string Telephone { get; set; }
    public required string Email { get; set; }
    public string? SiteWeb { get; set; }
    public string? AssuranceDecennaleCompagnie { get; set; }
    public string? AssuranceDecennalePolice { get; set; }
    public string? AssuranceDecennaleCouverture { get; set; }
    public byte[]? Logo_Data { get; set; }
    public string? CouleurPrimaire { get; set; }

    /// <summary>
    /// First nine characters of the SIRET, or the whole value when shorter; NumeroRCS builds on it.
    /// </summary>
    public string Siren => Siret.Length >= 9 ? Siret.Substring(0, 9) : Siret;
    /// <summary>
    /// Built only when the registry city is set: city "Lyon" and SIRET "12345678900012" give "Lyon
    /// B 123456789"; otherwise null.
    /// </summary>
    public string? NumeroRCS => !string.IsNullOrEmpty(RcsVille) ? $"{RcsVille} B {Siren}" : null;

    public string AdresseComplete
    {
        get
        {
            // Same layout as CompanyInfo: the complement line appears only when non-empty, and the
            // postcode and city always form the last line.
            return $"{Adresse}{(string.IsNullOrEmpty(ComplementAdresse) ? "" : "\n" + ComplementAdresse)}\n{CodePostal} {Ville}";
        }
    }

    public string? MentionLegaleIdentite
    {
        get
        {
            if (!string.IsNullOrEmpty(FormeJuridique))
                return $"{FormeJuridique}{(CapitalSocial == null ? "" : $" – Capital : {CapitalSocial.Value:N0} €")}";
            return null;
        }
    }
}
