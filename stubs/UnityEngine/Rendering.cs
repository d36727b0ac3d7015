// Stand-in for the Unity engine (UnityEngine): not Unity's code; only what this project calls.
// Rendering as data only, nothing is drawn: meshes, renderers, sprites, textures, materials, shaders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public enum SpriteTileMode
    {
        Continuous = 0,
        Adaptive = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Vector2[] m_UV = new Vector2[0];
        Vector3[] m_Normals = new Vector3[0];
        Bounds m_Bounds;

        public Mesh()
        {
        }

        // Like Unity, the arrays are copied in and out.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                // As in Unity, assigning triangles recalculates the bounds.
                m_Triangles = Copy(value);
                RecalculateBounds();
            }
        }

        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        static T[] Copy<T>(T[] a)
        {
            return a == null ? new T[0] : (T[])a.Clone();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_UV = new Vector2[0];
            m_Normals = new Vector3[0];
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices)
            {
                b.Encapsulate(v);
            }
            m_Bounds = b;
        }

        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            m_Normals = normals;
        }

        /// <summary>
        /// Does nothing in this stub, so tangents are never computed; Unity fills the mesh's
        /// tangents from its normals and UVs.
        /// </summary>
        public void RecalculateTangents()
        {
        }

        /// <summary>
        /// Has no effect here; in Unity it is only a hint that the mesh will be updated often, so
        /// leaving it out changes no mesh data.
        /// </summary>
        public void MarkDynamic()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        // mesh and sharedMesh are one object here; reading mesh makes one when there is none.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh is null)
                {
                    m_Mesh = new Mesh();
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };
#pragma warning disable 0649
        int m_Id;
#pragma warning restore 0649

        public int id { get { return m_Id; } }
        public string name { get { return IDToName(m_Id); } }

        // Layers are numbered in the order their names are first used; 0 is "Default".
        public static int NameToID(string name)
        {
            lock (s_Names)
            {
                int i = s_Names.IndexOf(name);
                if (i < 0)
                {
                    s_Names.Add(name);
                    i = s_Names.Count - 1;
                }
                return i;
            }
        }

        public static string IDToName(int id)
        {
            lock (s_Names)
            {
                return id >= 0 && id < s_Names.Count ? s_Names[id] : "";
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[1];
        [SerializeField] int m_SortingLayerID;
        [SerializeField] int m_SortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // material and sharedMaterial are one object here.
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        // World axis-aligned box of what the renderer shows.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (transform is null || !TryGetLocalBounds(out local))
                {
                    return new Bounds(transform is null ? Vector3.zero : transform.position, Vector3.zero);
                }
                return WorldBounds(transform, local);
            }
        }

        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = new Bounds();
            return false;
        }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds b = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            }
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            MeshFilter filter = gameObject.GetComponent<MeshFilter>();
            Mesh mesh = filter is null ? null : filter.sharedMesh;
            local = mesh is null ? new Bounds() : mesh.bounds;
            return !(mesh is null);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;
        [SerializeField] SpriteDrawMode m_DrawMode = SpriteDrawMode.Simple;
        [SerializeField] Vector2 m_Size = Vector2.one;
        [SerializeField] SpriteTileMode m_TileMode = SpriteTileMode.Continuous;
        [SerializeField] float m_AdaptiveModeThreshold = 0.5f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                if (m_DrawMode == SpriteDrawMode.Simple && !(value is null))
                {
                    m_Size = value.bounds.size;
                }
            }
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }

        // Switching to Sliced or Tiled starts from the sprite's own size.
        public SpriteDrawMode drawMode
        {
            get { return m_DrawMode; }
            set
            {
                if (value != m_DrawMode && value != SpriteDrawMode.Simple && !(m_Sprite is null))
                {
                    m_Size = m_Sprite.bounds.size;
                }
                m_DrawMode = value;
            }
        }

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        public SpriteTileMode tileMode { get { return m_TileMode; } set { m_TileMode = value; } }
        public float adaptiveModeThreshold { get { return m_AdaptiveModeThreshold; } set { m_AdaptiveModeThreshold = value; } }

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = new Bounds();
            if (m_Sprite is null)
            {
                return false;
            }
            local = m_Sprite.bounds;
            if (m_DrawMode != SpriteDrawMode.Simple)
            {
                Vector2 pivot = m_Sprite.NormalizedPivot;
                local = new Bounds(new Vector3((0.5f - pivot.x) * m_Size.x, (0.5f - pivot.y) * m_Size.y, 0f), new Vector3(m_Size.x, m_Size.y, 0f));
            }
            return true;
        }
    }

    /// <summary>
    /// Does not override TryGetLocalBounds, so bounds is a zero-size box at the transform position
    /// whatever the positions are; Unity's line renderer bounds enclose the drawn line.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] float m_StartWidth = 1f;
        [SerializeField] float m_EndWidth = 1f;
        [SerializeField] bool m_UseWorldSpace = true;
        [SerializeField] bool m_Loop;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }

        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        Sprite()
        {
        }

        // pivot is normalized (0..1 over the rect).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        public Vector2 pivot { get { return new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height); } }
        internal Vector2 NormalizedPivot { get { return m_Pivot; } }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f), size);
            }
        }
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        static readonly Lazy<Texture2D> s_White = new Lazy<Texture2D>(() => new Texture2D(4, 4) { name = "UnityWhite" });

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public static Texture2D whiteTexture { get { return s_White.Value; } }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>
        {
            { "Sprites/Default", new Shader("Sprites/Default", "_MainTex", "_Color") },
            { "Sprites/Diffuse", new Shader("Sprites/Diffuse", "_MainTex", "_Color") },
        };
        internal readonly string[] m_Properties;

        Shader(string name, params string[] properties)
        {
            this.name = name;
            m_Properties = properties;
        }

        // Only the engine's sprite shaders exist; any other name is a shader the project lacks.
        public static Shader Find(string name)
        {
            Shader s;
            return name != null && s_Shaders.TryGetValue(name, out s) ? s : null;
        }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        int m_RenderQueue = 3000;

        public Material(Shader shader)
        {
            m_Shader = shader;
            if (HasProperty("_Color"))
            {
                m_Colors["_Color"] = Color.white;
            }
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

        public bool HasProperty(string propertyName)
        {
            return !(m_Shader is null) && Array.IndexOf(m_Shader.m_Properties, propertyName) >= 0;
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void SetColor(string n, Color value) { m_Colors[n] = value; }
        public Color GetColor(string n) { Color c; return m_Colors.TryGetValue(n, out c) ? c : Color.clear; }
        public void SetTexture(string n, Texture value) { m_Textures[n] = value; }
        public Texture GetTexture(string n) { Texture t; return m_Textures.TryGetValue(n, out t) ? t : null; }
        public void SetTextureScale(string n, Vector2 value) { m_Scales[n] = value; }
        public Vector2 GetTextureScale(string n) { Vector2 v; return m_Scales.TryGetValue(n, out v) ? v : Vector2.one; }
        public void SetTextureOffset(string n, Vector2 value) { m_Offsets[n] = value; }
        public Vector2 GetTextureOffset(string n) { Vector2 v; return m_Offsets.TryGetValue(n, out v) ? v : Vector2.zero; }
    }
}
