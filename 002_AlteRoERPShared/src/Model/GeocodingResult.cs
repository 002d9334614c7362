/*
 * Holds a latitude and longitude pair as non-nullable doubles.
 */
namespace AlteRo.ERP.Shared.Model
{
    public class GeocodingResult
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
