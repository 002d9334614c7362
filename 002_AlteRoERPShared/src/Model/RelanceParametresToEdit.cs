/*
 * Settings for one dunning level: level number, title, delay in days and two text blocks.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class RelanceParametresToEdit
	{
		public int? Id { get; set; }
		public int Niveau { get; set; } = 1; //1 à 4
		public string? Titre { get; set; }
		public int DelaiJours { get; set; }
		public string? Texte1 { get; set; }
		public string? Texte2 { get; set; }
	}
}
