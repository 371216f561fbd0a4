// Stand-in of the Unity engine for this build (not Unity's code): textures, sprites, materials, meshes, renderers and cameras (values only, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        static Texture2D white;
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here; Unity keeps it as the render texture's depth buffer
        /// bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    // A cut of a texture; pivot is in pixels from the rect's bottom-left, as in Unity.
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The extrude and meshType arguments are ignored, and no sprite mesh is built; Unity uses
        /// them to shape the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        // The same name always gives the same id.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    // Holds the values set on it by property id; copies take the values of the source.
    public class Material : Object
    {
        Dictionary<int, object> values = new Dictionary<int, object>();
        public Material(Material source) { name = source.name; values = new Dictionary<int, object>(source.values); }
        internal Material() { } // the engine's own default materials

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetInt(int nameID, int value) => values[nameID] = value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(string name, Vector3 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        /// <summary>
        /// This has no effect here; in Unity it marks the mesh for frequent updates.
        /// </summary>
        public void MarkDynamic() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        [System.NonSerialized] bool instanced;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Bounds localBounds { get; set; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; instanced = false; } }
        // As in Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced && m_Material != null) { m_Material = new Material(m_Material); instanced = true; }
                return m_Material;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        // As in Unity, a new sprite renderer draws with the default sprite material.
        public SpriteRenderer() => sharedMaterial = new Material { name = "Sprites-Default" };
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        // World bounds of the sprite at the transform's position and scale (rotation ignored).
        public Bounds bounds
        {
            get
            {
                var p = transform.position;
                if (sprite == null) return new Bounds(p, Vector3.zero);
                var s = transform.lossyScale;
                float ppu = sprite.pixelsPerUnit, w = sprite.rect.width / ppu * s.x, h = sprite.rect.height / ppu * s.y;
                var c = new Vector3(p.x + w * (0.5f - sprite.pivot.x / sprite.rect.width), p.y + h * (0.5f - sprite.pivot.y / sprite.rect.height), p.z);
                return new Bounds(c, new Vector3(System.Math.Abs(w), System.Math.Abs(h), 0));
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positionCount && i < positions.Length; i++) this.positions[i] = positions[i];
        }
    }

    public class SpriteMask : Renderer
    {
        public float alphaCutoff { get; set; } = 0.5f;
    }

    // Orthographic camera math over the target texture's size, or the screen's.
    public class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();
        public static Camera main => enabledCameras.Find(c => c && c.CompareTag("MainCamera"));
        void OnEnable() => enabledCameras.Add(this);
        void OnDisable() => enabledCameras.Remove(this);

        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        float HalfWidth => orthographicSize * pixelWidth / System.Math.Max(1, pixelHeight);

        /// <summary>
        /// The camera is treated as orthographic and unrotated, so only offsets from its position
        /// are scaled; Unity also applies the camera's rotation and perspective projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3((position.x - c.x) / HalfWidth * 0.5f * pixelWidth + 0.5f * pixelWidth,
                (position.y - c.y) / orthographicSize * 0.5f * pixelHeight + 0.5f * pixelHeight, position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(c.x + (position.x / pixelWidth - 0.5f) * 2 * HalfWidth,
                c.y + (position.y / pixelHeight - 0.5f) * 2 * orthographicSize, c.z + position.z);
        }
    }
}
