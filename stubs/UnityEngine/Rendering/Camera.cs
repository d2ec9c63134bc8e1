// Stand-in for UnityEngine (Unity engine core): Camera with real perspective/orthographic projection maths from its transform over Screen size; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Models a camera's projection maths over Screen size or a target texture without rendering
    /// anything. Viewport conversions go through the transform's inverse rotation, and the screen
    /// and ray methods build on them through pixelRect.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        float aspectOverride = -1f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public int pixelWidth => Mathf.Max(1, Mathf.RoundToInt((targetTexture != null ? targetTexture.width : Screen.width) * rect.width));
        public int pixelHeight => Mathf.Max(1, Mathf.RoundToInt((targetTexture != null ? targetTexture.height : Screen.height) * rect.height));
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, pixelWidth, pixelHeight);
            }
        }

        public float aspect
        {
            get => aspectOverride > 0f ? aspectOverride : (float)pixelWidth / pixelHeight;
            set => aspectOverride = value;
        }
        public void ResetAspect() => aspectOverride = -1f;

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Camera-local frame: x right, y up, z forward (distance in front of the camera).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic)
                return new Vector3(0.5f + l.x / (orthographicSize * aspect) * 0.5f, 0.5f + l.y / orthographicSize * 0.5f, l.z);
            float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            return new Vector3(0.5f + l.x / (z * TanHalf * aspect) * 0.5f, 0.5f + l.y / (z * TanHalf) * 0.5f, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float x = (position.x - 0.5f) * 2f, y = (position.y - 0.5f) * 2f;
            Vector3 l = orthographic
                ? new Vector3(x * orthographicSize * aspect, y * orthographicSize, position.z)
                : new Vector3(x * TanHalf * aspect * position.z, y * TanHalf * position.z, position.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float x = (position.x - 0.5f) * 2f, y = (position.y - 0.5f) * 2f;
            Quaternion r = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + r * new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane), r * Vector3.forward);
            Vector3 l = new Vector3(x * TanHalf * aspect, y * TanHalf, 1f);
            return new Ray(transform.position + r * (l * nearClipPlane), (r * l).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>
        /// Renders nothing in this stub, unlike Unity, which renders the camera once.
        /// </summary>
        public void Render() { }
        /// <summary>
        /// Renders nothing here and returns true for any non-null cubemap, while Unity renders the
        /// faces and can return false when rendering fails.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask = 63) => cubemap != null;
    }
}
