/*
 * Asset holding per-area fog and light settings. Use applies one asset to global shader values and
 * RenderSettings and records it in Current. Lerp blends two assets without changing Current or fog
 * mode. The static torch flag alters both paths the same way.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Ambient Data", menuName = "Wizordum/Ambient Data", order = 1)]
public class AmbientData : ScriptableObject
{
    public void Use() {
        // With torch on, view distance is at least 6, contrast is fixed at 0.1, brightness rises
        // by 0.1, fog starts at 1 and density is capped at 0.5.
        var distance = torch ? Mathf.Max(6f, viewDistance) : viewDistance;
        var color = ambientColor;

        Shader.SetGlobalFloat("_LtContrast", torch ? 0.1f : lightContrast);
        Shader.SetGlobalFloat("_LtBrightness", lightBrightness + (torch ? 0.1f : 0f));

        RenderSettings.fogStartDistance = torch ? 1f : 0f;
        RenderSettings.fogEndDistance = distance;
        RenderSettings.fogColor = color;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogDensity = torch ? Mathf.Min(0.5f, fogDensity) : fogDensity;

        // The radar size uses the untorched view distance: 20 gives 23, and 4 gives 10 + 3 = 13.
        if (Level.GetPlayer(0) != null)
            Level.GetPlayer(0).SetChunkRadarSize(Mathf.Max(viewDistance, 10f) + 3f);

        Current = this;
    }

    public static void Lerp(AmbientData a1, AmbientData a2, float time) {
        var distance = Mathf.Lerp(a1.viewDistance, a2.viewDistance, time);
        // The radar below uses the blended distance before the torch minimum is applied.
        var fdistance = torch ? Mathf.Max(6f, distance) : distance;
        var color = Color.Lerp(a1.ambientColor, a2.ambientColor, time);

        Shader.SetGlobalFloat("_LtContrast", torch ? 0.1f : Mathf.Lerp(a1.lightContrast, a2.lightContrast, time));
        Shader.SetGlobalFloat("_LtBrightness", Mathf.Lerp(a1.lightBrightness, a2.lightBrightness, time) + (torch ? 0.1f : 0f));
        RenderSettings.fogStartDistance = torch ? 1f : 0f;
        RenderSettings.fogEndDistance = fdistance;
        RenderSettings.fogColor = color;
        var density = Mathf.Lerp(a1.fogDensity, a2.fogDensity, time);
        RenderSettings.fogDensity = torch ? Mathf.Min(0.5f, density) : density;

        if (Level.GetPlayer(0) != null)
            Level.GetPlayer(0).SetChunkRadarSize(Mathf.Max(distance, 10f) + 3f);
        
    }

    // Common
    public string displayName = "";
    public int id = -1;
    public float viewDistance = 20f;

    public Color ambientColor = Color.black;

    public FogMode fogMode = FogMode.Linear;
    public float fogDensity = .5f;
    public float lightBrightness;
    public float lightContrast;

    // Run
    public static AmbientData Current;
    public static bool torch;
}
