// Stand-in for the ERP API server: the settings routes.
namespace AlteRo.ERP.Api;

public static class SettingsEndpoints
{
    public static void Map(WebApplication app)
    {
    }
}
