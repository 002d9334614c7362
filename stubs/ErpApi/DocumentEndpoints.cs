// Stand-in for the ERP API server: the document routes.
namespace AlteRo.ERP.Api;

public static class DocumentEndpoints
{
    public static void Map(WebApplication app)
    {
    }
}
