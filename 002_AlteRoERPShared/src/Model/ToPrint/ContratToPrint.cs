/*
 * Print model for a contract. It inherits issuer, client, lines and totals from DocumentPrintBase
 * and adds start, end and effective dates, duration and renewal terms, periodic amount,
 * solar-installation details, signature mentions and an ordered list of clauses.
 */
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model.ToPrint;

public class ContratToPrint : DocumentPrintBase
{
    public override string DocumentTitle => "CONTRAT";

    // --- Durée et renouvellement ---
    public DateTime? DateDebut { get; set; }
    public DateTime? DateFin { get; set; }
    public DateTime? DateEffet { get; set; }

    /// <summary>
    /// Durée en texte (ex: "12 mois", "2 ans").
    /// </summary>
    public string? Duree { get; set; }

    /// <summary>
    /// The renewal flag and its conditions text are independent properties; neither is derived from
    /// the other.
    /// </summary>
    public bool EstTaciteReconduction { get; set; }
    public string? ConditionsTaciteReconduction { get; set; }

    public string? PreavisResiliation { get; set; }
    public string? ConditionsResiliation { get; set; }

    // --- Financier ---
    public string? Periodicite { get; set; } // Mensuel, Annuel, Forfait
    public decimal? MontantPeriodique { get; set; }

    // --- Spécifique Solaire ---
    public string? WarrantyLevel { get; set; }
    public string? ClientType { get; set; } // Indiv, Pro...
    public decimal? PuissanceCentrale { get; set; } // kWc
    public decimal? PrixAnnuelHt { get; set; }
    public int? VisitesParAn { get; set; }

    // --- Signature ---
    public DateTime? DateSignature { get; set; }
    public string? VersionContrat { get; set; }
    /// <summary>
    /// Default signature captions for each party; assign them to print other wording.
    /// </summary>
    public string MentionSignatureEmetteur { get; set; } = "Pour l'émetteur – Lu et approuvé – Date et signature :";
    public string MentionSignatureClient { get; set; } = "Pour le client – Lu et approuvé – Date et signature :";
    public string? VilleSignature { get; set; }

    /// <summary>
    /// Starts as an empty list, so renderers can iterate without a null check; NumeroArticle is set
    /// on each clause and is not taken from list position.
    /// </summary>
    public List<ContratClause> Clauses { get; set; } = new();
}
