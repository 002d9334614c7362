// Stand-in for the ERP API server: the tiers routes.
namespace AlteRo.ERP.Api;

public static class TiersEndpoints
{
    public static void Map(WebApplication app)
    {
    }
}
