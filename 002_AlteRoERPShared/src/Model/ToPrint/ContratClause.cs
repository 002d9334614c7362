/*
 * One numbered contract article with its title and body text.
 */
namespace AlteRo.ERP.Shared.Model.ToPrint;

public class ContratClause
{
    public int NumeroArticle { get; set; }
    public required string TitreArticle { get; set; }
    public required string ContenuArticle { get; set; }
}
