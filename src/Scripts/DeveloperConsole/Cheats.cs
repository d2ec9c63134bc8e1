/// <summary>
/// Global god-mode and noclip flags, flipped by console commands.
/// </summary>
public static class Cheats
{
    public static bool godMode = false;
    public static bool noclip = false;
}
