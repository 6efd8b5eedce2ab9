// Stand-in for UnityEngine's rendering, physics and asset types. Nothing is drawn: meshes keep
// their bounds, textures keep their pixels, and a bundle is never found.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object { public Bounds bounds { get; set; } }
    public sealed class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        /// <summary>World-space bounds of the mesh beside it, or a point at the object's position.</summary>
        public Bounds bounds => WorldBounds(transform, GetComponent<MeshFilter>()?.sharedMesh?.bounds);

        /// <summary>
        /// SkinnedMeshRenderer.localBounds is never consulted, and trail, line and particle
        /// renderers get a zero-size box at the object's position; Unity's bounds cover what each
        /// renderer actually draws.
        /// </summary>
        internal static Bounds WorldBounds(Transform owner, Bounds? local)
        {
            if (local == null) return new Bounds(owner.position, Vector3.zero);
            Bounds l = local.Value;
            var result = new Bounds(owner.TransformPoint(l.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(owner.TransformPoint(new Vector3((i & 1) == 0 ? l.min.x : l.max.x, (i & 2) == 0 ? l.min.y : l.max.y, (i & 4) == 0 ? l.min.z : l.max.z)));
            return result;
        }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { public Bounds localBounds; }
    public sealed class ParticleSystemRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer { }
    public sealed class LineRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Renderer.WorldBounds(transform, new Bounds(center, size));
    }
    public class Joint : Component { }
    public sealed class Rigidbody : Component { }

    public sealed class Light : Behaviour { public Color color = Color.white; }
    public sealed class Animator : Behaviour { public float speed { get; set; } = 1f; }
    public sealed class Camera : Behaviour { }

    public sealed class ParticleSystem : Component
    {
        internal Color m_startColor = Color.white;
        internal bool m_playOnAwake = true, m_colorOverLifetimeEnabled;
        internal MinMaxGradient m_colorOverLifetime;
        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get => _system.m_startColor; set => _system.m_startColor = value.color; }
            public bool playOnAwake { get => _system.m_playOnAwake; set => _system.m_playOnAwake = value; }
        }
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _system;
            internal ColorOverLifetimeModule(ParticleSystem system) { _system = system; }
            public bool enabled { get => _system.m_colorOverLifetimeEnabled; set => _system.m_colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => _system.m_colorOverLifetime; set => _system.m_colorOverLifetime = value; }
        }
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }
    }

    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
    }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> _colors;
        public Material() { _colors = new Dictionary<string, Color> { ["_Color"] = Color.white }; }
        public Material(Material source) { _colors = new Dictionary<string, Color>(source._colors); name = source.name; }
        /// <summary>
        /// Reflects only _Color and colours set so far, not a shader's property list as in Unity,
        /// so SetColor on any name makes this true.
        /// </summary>
        public bool HasProperty(string property) => _colors.ContainsKey(property);
        public void SetColor(string property, Color color) => _colors[property] = color;
        public Color GetColor(string property) => _colors.TryGetValue(property, out Color c) ? c : Color.clear;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        internal Color[] m_pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        protected Texture(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void SetPixels(Color[] colors) => m_pixels = (Color[])colors.Clone();
        /// <summary>
        /// Does nothing, since SetPixels already stores pixels where GetPixels reads them; Unity
        /// needs Apply to upload changes to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>Copies the active render texture's pixels in source into this texture at (x, y).</summary>
        public void ReadPixels(Rect source, int x, int y)
        {
            // With no active render texture nothing is copied, whereas Unity reads from the
            // screen; out-of-range pixels are skipped silently.
            RenderTexture from = RenderTexture.active;
            for (int row = 0; row < (int)source.height; row++)
                for (int col = 0; col < (int)source.width; col++)
                {
                    int sx = (int)source.x + col, sy = (int)source.y + row, tx = x + col, ty = y + row;
                    if (from != null && sx < from.width && sy < from.height && tx < width && ty < height)
                        m_pixels[ty * width + tx] = from.m_pixels[sy * from.width + sx];
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Always allocates a new texture and ignores the depth argument; Unity reuses pooled
        /// textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture temp) => Object.DestroyImmediate(temp);
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies pixels by flat index with no scaling and leaves RenderTexture.active unchanged;
        /// Unity stretches the source to fill dest and makes dest the active target.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) =>
            Array.Copy(source.m_pixels, dest.m_pixels, Math.Min(source.m_pixels.Length, dest.m_pixels.Length));
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public Rect rect => textureRect;
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Font : Object { }

    public sealed class AssetBundle : Object
    {
        /// <summary>No bundle exists in this stand-in.</summary>
        public static AssetBundle LoadFromFile(string path) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public string[] GetAllAssetNames() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
        public RenderMode renderMode;
        public Camera worldCamera;
    }
    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }
    public sealed class CanvasRenderer : Component { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
}
