/*
 * Keeps a float copy of the global light texture and adds or subtracts light stamps into it,
 * writing the clamped sum back to the texture. Initialize binds the shader textures and zeroes the
 * buffer, so it must run before any SetLight. A light is removed by repeating SetLight with the
 * same arguments and set false. Because the buffer itself is never clamped, overlapping lights can
 * be removed without disturbing each other.
 */
using UnityEngine;

public static class Lighting
{
    /// <summary>
    /// Per-pixel RGB sums indexed [x, y, channel]; allocated only on the first Initialize.
    /// </summary>
    private static float[,,] pixels = null;
    private static int textureSize = 2048;

    public static void Initialize()
    {
        
        Shader.SetGlobalTexture("_LightTex", Game.Defines.lightTexture);
        Shader.SetGlobalTexture("_NoiseTex", Game.Defines.perlinNoiseTexture);
        textureSize = Game.Defines.lightTexture.width;
        if (pixels == null) pixels = new float[textureSize, textureSize, 3];
        for (int ro = 0; ro < textureSize; ro++)
            for (int co = 0; co < textureSize; co++)
                for (int to = 0; to < 3; to++)
                    pixels[ro, co, to] = 0;
        GameUtil.ClearLightTexture();
    }

    public static void SetLight(Vector3 worldPos, int range, Texture2D texture, int heightFactor, bool set)
    {
        int row = range;
        int w = Game.Defines.lightTexture.width;
        int h = Game.Defines.lightTexture.height;
        
        // Maps world x and z from -64..64 onto the texture: with a 2048-wide texture, scale is 16
        // and world x 0 lands on pixel 1024.
        float scale = (float)w / 128f;

        int wx = (int)((worldPos.x + 64f) * scale);
        int wy = (int)((worldPos.z + 64f) * scale);

        range = (int)(range * scale);

        Texture2D tex = Game.Defines.smallLightTexture;
        // row keeps the unscaled range: 1 picks the small stamp and anything larger the big one,
        // while a passed texture overrides both.
        if (row > 1)
        tex = Game.Defines.bigLightTexture;

        if (texture)
            tex = texture;

        Color col = Color.black;

        // Dims with height: a heightFactor of 1 gives 0.7 and 2 gives 0.4.
        float pixelValue = 1f - heightFactor * 0.3f;
        
        
        for (int ro = -tex.width / 2; ro < tex.width / 2; ro++)
        {
            for (int co = -tex.height / 2; co < tex.height / 2; co++)
            {
                Color color = tex.GetPixel(ro + tex.width / 2, co + tex.height / 2);
                color *= pixelValue;

                int posRow = ro + wx;
                int posCol = co + wy;
                float v = set ? 1f : -1f;

                // Stamp pixels that fall outside the texture are skipped, so lights near the
                // border are clipped.
                if (posRow >= 0 && posRow < textureSize && posCol >= 0 && posCol < textureSize)
                {
                    pixels[posRow, posCol, 0] += color.r * v;
                    pixels[posRow, posCol, 1] += color.g * v;
                    pixels[posRow, posCol, 2] += color.b * v;

                    col.a = 1f;
                    col.r = Mathf.Clamp(pixels[posRow, posCol, 0], 0f, 1f);
                    col.g = Mathf.Clamp(pixels[posRow, posCol, 1], 0f, 1f);
                    col.b = Mathf.Clamp(pixels[posRow, posCol, 2], 0f, 1f);
                    
                    Game.Defines.lightTexture.SetPixel(posRow, posCol, col);
                }
            }
        }
        // Uploads the changed pixels once per call instead of once per pixel.
        Game.Defines.lightTexture.Apply();
    }
}
