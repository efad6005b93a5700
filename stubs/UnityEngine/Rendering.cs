// Stand-in for the engine's renderers and text meshes: they keep their state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_SharedMaterials = new Material[0];
        bool m_MaterialsInstanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// True here whenever the renderer is enabled and its object is active, while in Unity it
        /// is true only when some camera actually sees the renderer.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        /// <summary>
        /// A zero-size box at the transform's position in this stub, whereas Unity returns the
        /// world-space box around the rendered mesh.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
            set { sharedMaterials = new[] { value }; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_SharedMaterials.Clone();
            set { m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; m_MaterialsInstanced = false; }
        }
        // Like the engine: the first access to material(s) gives this renderer its own copies.
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; m_MaterialsInstanced = true; }
        }
        public Material[] materials
        {
            get
            {
                if (!m_MaterialsInstanced)
                {
                    if (m_SharedMaterials.Length == 0) m_SharedMaterials = new[] { new Material(Shader.Find("Standard")) };
                    for (int i = 0; i < m_SharedMaterials.Length; i++)
                        if (m_SharedMaterials[i] != null)
                            m_SharedMaterials[i] = new Material(m_SharedMaterials[i]) { name = m_SharedMaterials[i].name + " (Instance)" };
                    m_MaterialsInstanced = true;
                }
                return (Material[])m_SharedMaterials.Clone();
            }
            set { sharedMaterials = value; m_MaterialsInstanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        Vector2 m_Size;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size
        {
            get => sprite != null && drawMode == SpriteDrawMode.Simple ? new Vector2(sprite.rect.width, sprite.rect.height) / sprite.pixelsPerUnit : m_Size;
            set => m_Size = value;
        }
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 sz = size;
                // Centred on the transform's position and ignoring the sprite's pivot and any
                // rotation, unlike Unity, whose sprite bounds follow the pivot offset.
                return new Bounds(transform.position, new Vector3(Math.Abs(sz.x * s.x), Math.Abs(sz.y * s.y), 0f));
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            // Once an instance exists, it is returned even if sharedMesh is later set to another
            // mesh, whereas Unity would copy the newly assigned shared mesh.
            get { if (m_Mesh == null) { m_Mesh = sharedMesh != null ? Object.Instantiate(sharedMesh) : new Mesh(); sharedMesh = m_Mesh; } return m_Mesh; }
            set { m_Mesh = value; sharedMesh = value; }
        }
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public float tabSize { get; set; } = 4f;
        public bool richText { get; set; } = true;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    // Sorting layers: "Default" is 0; other names get ids when first used (the project's layer list is missing).
    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };

        public int id { get; private set; }
        public string name => IDToName(id);
        public int value => id;
        public static SortingLayer[] layers
        {
            get
            {
                var r = new SortingLayer[s_Names.Count];
                for (int i = 0; i < r.Length; i++) r[i] = new SortingLayer { id = i };
                return r;
            }
        }

        public static string IDToName(int id) { lock (s_Names) return id >= 0 && id < s_Names.Count ? s_Names[id] : "<unknown layer>"; }
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            lock (s_Names)
            {
                int i = s_Names.IndexOf(name);
                if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
                return i;
            }
        }
        public static int GetLayerValueFromID(int id) => id;
        public static int GetLayerValueFromName(string name) => NameToID(name);
        public static bool IsValid(int id) { lock (s_Names) return id >= 0 && id < s_Names.Count; }
    }

    // Layers: the engine's built-in names, other names get a free layer when first used (the project's list is missing).
    public struct LayerMask
    {
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) { lock (s_Names) return layer >= 0 && layer < 32 ? s_Names[layer] : ""; }
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                int i = Array.IndexOf(s_Names, layerName);
                if (i >= 0) return i;
                // New names take the lowest empty slot from 8 upward, and slots 3, 6 and 7 are
                // never handed out; once all are taken the result is -1, which Unity gives for any
                // name that is not defined.
                for (i = 8; i < 32; i++) if (s_Names[i] == "") { s_Names[i] = layerName; return i; }
                return -1;
            }
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
