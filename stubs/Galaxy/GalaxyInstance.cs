// Stand-in for GOG Galaxy SDK (Galaxy.Api): a plain local replacement; GaseGog's calls are added here later.
namespace Galaxy.Api
{
    public class GalaxyInstance
    {
    }
}
