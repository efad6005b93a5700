// Stand-in for the engine's Camera: draws nothing, but converts between screen, viewport and world space
// with the real projection math (the camera looks along its local +z).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public Camera() { }

        public static Camera main
        {
            get
            {
                foreach (var o in EngineHost.FindObjects(typeof(Camera), false))
                    if (((Camera)o).enabled && ((Camera)o).CompareTag("MainCamera")) return (Camera)o;
                return null;
            }
        }
        /// <summary>
        /// Always main, where Unity's current is the camera now rendering and null outside
        /// rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var o in EngineHost.FindObjects(typeof(Camera), false)) if (((Camera)o).enabled) list.Add((Camera)o);
                return list.ToArray();
            }
        }
        public static int allCamerasCount => allCameras.Length;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }

        public Rect pixelRect
        {
            get
            {
                int w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                int w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        float m_Aspect = -1f;
        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;
            set => m_Aspect = value;
        }
        public void ResetAspect() => m_Aspect = -1f;

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public Matrix4x4 projectionMatrix
        {
            get => orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            // Assigned matrices are dropped and the getter always rebuilds from the camera's
            // settings, whereas Unity keeps a custom projection until ResetProjectionMatrix.
            set { }
        }

        // Half extents of the view at distance z in front of the camera (in camera space, before its scale).
        Vector2 HalfExtents(float z)
        {
            float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector2(h * aspect, h);
        }

        Vector3 CameraPoint(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 WorldPoint(Vector3 cam) => transform.position + transform.rotation * cam;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = CameraPoint(position);
            Vector2 half = HalfExtents(c.z);
            if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(c.x / half.x * 0.5f + 0.5f, c.y / half.y * 0.5f + 0.5f, c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            return WorldPoint(new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            return new Ray(transform.position, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>
        /// Nothing is drawn and targetTexture is never written, unlike Unity, which renders the
        /// camera here.
        /// </summary>
        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
    }
}
