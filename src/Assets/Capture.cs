/*
 * Renders the camera into a cubemap, converts it to an equirectangular panorama and saves that as
 * a PNG under the data folder; two on-screen buttons run the steps, and Save writes whatever the
 * last capture left.
 */
using System.IO;
using UnityEngine;

public class Capture : MonoBehaviour
{
    [SerializeField]
    Camera _targetCamera;
    [SerializeField]
    string _filename = "Capture.png";
    [SerializeField]
    RenderTexture _cubemapRT;
    [SerializeField]
    RenderTexture _equirectangularRT;

    public void CaptureCubemap()
    {
        _targetCamera.RenderToCubemap(_cubemapRT);
        _cubemapRT.ConvertToEquirect(_equirectangularRT, Camera.MonoOrStereoscopicEye.Mono);
    }

    public void Save() {
        Texture2D tex = new Texture2D(_equirectangularRT.width, _equirectangularRT.height);
        // ReadPixels copies from the active render texture, so this must be set first.
        RenderTexture.active = _equirectangularRT;
        tex.ReadPixels(new Rect(0, 0, _equirectangularRT.width, _equirectangularRT.height), 0, 0);
        byte[] bytes = tex.EncodeToPNG();
        // WriteAllBytes overwrites any file already at this path.
        string path = Path.Combine(Application.dataPath, _filename);
        File.WriteAllBytes(path, bytes);
        Debug.Log("Saved to " + path);
    }

    private void OnGUI() {
        if (GUI.Button(new Rect(5, 5, 100, 40), "Capture")) {
            CaptureCubemap();
        }
        if (GUI.Button(new Rect(110, 5, 100, 40), "Save")) {
            Save();
        }
    }
}
