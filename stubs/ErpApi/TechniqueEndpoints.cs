// Stand-in for the ERP API server: the technique routes.
namespace AlteRo.ERP.Api;

public static class TechniqueEndpoints
{
    public static void Map(WebApplication app)
    {
    }
}
