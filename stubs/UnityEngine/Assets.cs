// Stand-in for the Unity engine's assets and Resources: TextAsset, Texture2D (keeps its pixels),
// Sprite, AudioClip, Material. Resources reads the files under Engine.ResourcesPath: a text file
// is a TextAsset, an empty art file a blank Sprite or a silent AudioClip, a missing one null;
// a PNG's header gives its sprite's pixel size, and a "<file>.meta" beside it the pixels per unit
// it was imported with ("spritePixelsToUnits: N"); "Prefabs/..." paths return what the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class TextAsset : Object
    {
        private readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped here, whatever wrapMode says, while
        /// Unity clamps or repeats them according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }
        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        /// <summary>The block's pixels row by row from its bottom-left corner.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Both Apply overloads do nothing here, because the pixels live only in this array;
        /// Unity's Apply uploads them to the graphics card.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }

        private int Index(int x, int y)
        {
            // clamp, as the engine's default wrap mode does
            return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3(size.x * 0.5f - pivot.x / pixelsPerUnit, size.y * 0.5f - pivot.y / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // pivot is given relative to the rect (0..1); kept in pixels, as the engine reports it
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        /// <summary>
        /// These are fixed values: samples is always 0, channels 1 and frequency 44100, whereas
        /// Unity reports the clip's own data.
        /// </summary>
        public int samples { get { return 0; } }
        public int channels { get { return 1; } }
        public int frequency { get { return 44100; } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, while Unity's Shader.Find returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || (type == typeof(Object) && Engine.Prefab(path) != null))
                return Engine.Prefab(path);
            string file = FindFile(path);
            return file == null ? null : Read(file, type);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            string folder = Path.Combine(Engine.ResourcesPath, path);
            if (!Directory.Exists(folder)) return new Object[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta"))
                            .OrderBy(f => f, StringComparer.Ordinal)
                            .Select(f => Read(f, type)).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// This does nothing and returns void, whereas Unity unloads unreferenced assets and
        /// returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        private static string FindFile(string path)
        {
            string full = Path.Combine(Engine.ResourcesPath, path);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(folder).Where(f => Path.GetFileNameWithoutExtension(f) == name)
                            .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        private static Object Read(string file, Type type)
        {
            string key = file + "|" + type.Name;
            if (cache.TryGetValue(key, out Object cached)) return cached;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool art = ext == ".png" || ext == ".jpg";
            bool sound = ext == ".wav" || ext == ".ogg" || ext == ".mp3";
            Object asset = null;
            if (type == typeof(Sprite) || (type == typeof(Object) && art))
            {
                if (!art) return null;
                byte[] head = File.ReadAllBytes(file);
                bool png = head.Length >= 24 && Encoding.ASCII.GetString(head, 1, 3) == "PNG";
                // Only a PNG's header gives the size here, and any other art file, such as a JPG,
                // becomes 4×4. The texture's pixels stay blank rather than holding the image, as
                // Unity's would.
                int width = png ? head[18] << 8 | head[19] : 4, height = png ? head[22] << 8 | head[23] : 4;
                Match ppu = Regex.Match(File.Exists(file + ".meta") ? File.ReadAllText(file + ".meta") : "", @"spritePixelsToUnits: *([0-9.]+)");
                var texture = new Texture2D(width, height);
                asset = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), ppu.Success ? float.Parse(ppu.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 100f);
            }
            else if (type == typeof(Texture2D) || type == typeof(Texture)) asset = art ? new Texture2D(4, 4) : null;
            else if (type == typeof(AudioClip) || (type == typeof(Object) && sound)) asset = sound ? new AudioClip { length = 1f } : null;
            else if (type == typeof(TextAsset) || type == typeof(Object)) asset = art || sound ? null : new TextAsset(File.ReadAllBytes(file));
            if (asset == null) return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            return cache[key] = asset;
        }
    }
}
