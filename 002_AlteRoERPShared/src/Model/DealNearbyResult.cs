/*
 * Deal row extended with a distance in kilometres and the deal's coordinates.
 */
namespace AlteRo.ERP.Shared.Model
{
	public class DealNearbyResult : DealToList
	{
		public double DistanceKm { get; set; }
		public decimal? Latitude { get; set; }
		public decimal? Longitude { get; set; }
	}
}
