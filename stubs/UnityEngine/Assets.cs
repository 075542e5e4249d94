// Stand-in for UnityEngine's assets: Texture, Texture2D (LoadImage reads PNG/JPG sizes through System.Drawing,
// EncodeToPNG writes a PNG of its pixels), RenderTexture, Cubemap, Sprite, Font, Material (properties kept in
// dictionaries), Shader, Mesh, AudioClip (length from a WAV header, other formats through ffprobe), TextAsset,
// ScriptableObject. Plain: nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
    }

    public enum TextureCompressionQuality { Best = 100 }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, DefaultHDR = 9 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// mipChain and linear are not kept; Unity uses them to build mip levels and to pick linear
        /// or sRGB sampling.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
            format = textureFormat;
        }

        internal Texture2D() : this(0, 0) { }

        public TextureFormat format { get; internal set; }

        Color32[] Pixels => pixels ??= new Color32[Math.Max(0, width * height)];

        void Resize(int w, int h)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            pixels = null;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            // Out-of-range coordinates are always clamped here (x = -3 reads column 0), whereas
            // Unity clamps or repeats them by the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, Pixels.Length); i++) Pixels[i] = colors[i]; }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>
        /// Does nothing, since the pixels live only in this array; in Unity, Apply uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads the image's size and pixels (PNG, JPG, BMP, GIF) through System.Drawing.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable, unlike Unity, which frees the
        /// readable copy when it is true.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            try
            {
                using (var ms = new MemoryStream(data))
                using (var bmp = new System.Drawing.Bitmap(ms))
                {
                    Resize(bmp.Width, bmp.Height);
                    var px = Pixels;
                    var rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                    var bits = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    var row = new byte[bmp.Width * 4];
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                        for (int x = 0; x < bmp.Width; x++)
                            px[(bmp.Height - 1 - y) * bmp.Width + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                    bmp.UnlockBits(bits);
                }
                return true;
            }
            catch (Exception)
            {
                // On undecodable bytes the texture becomes 8x8 with every pixel zero (transparent
                // black), where Unity shows a red question-mark image.
                Resize(8, 8);
                return false;
            }
        }

        byte[] Encode(System.Drawing.Imaging.ImageFormat f)
        {
            using (var bmp = new System.Drawing.Bitmap(Math.Max(1, width), Math.Max(1, height)))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        var c = Pixels[(height - 1 - y) * width + x];
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, f);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>Writes a blank PNG of the given size (ScreenCapture's stand-in).</summary>
        internal static void WriteBlankPng(string path, int width, int height)
        {
            using (var bmp = new System.Drawing.Bitmap(Math.Max(1, width), Math.Max(1, height)))
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, Experimental.Rendering.GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat { get; set; }
        public Experimental.Rendering.GraphicsFormat depthStencilFormat { get; set; }
        public int antiAliasing { get; set; } = 1;
        bool created;
        /// <summary>
        /// Only flips a flag: no GPU memory is allocated, and Release likewise just clears it.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public class Cubemap : Texture
    {
        internal Cubemap() { }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        internal Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit);
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public Material material { get; set; }
    }

    public class Shader : Object
    {
        internal readonly List<(string name, Rendering.ShaderPropertyType type)> properties = new List<(string, Rendering.ShaderPropertyType)>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader() { }

        /// <summary>A shader by name; every name is found (a plain shader of that name).</summary>
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };

        public int GetPropertyCount() => properties.Count;
        public string GetPropertyName(int index) => properties[index].name;
        public Rendering.ShaderPropertyType GetPropertyType(int index) => properties[index].type;
        public int FindPropertyIndex(string name) => properties.FindIndex(p => p.name == name);
        public int renderQueue { get; set; } = 2000;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int m_renderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.vectors) vectors[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
            foreach (var p in source.scales) scales[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
            m_renderQueue = source.m_renderQueue;
        }

        internal Material() : this((Shader)null) { }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public int renderQueue { get => m_renderQueue >= 0 ? m_renderQueue : shader != null ? shader.renderQueue : 2000; set => m_renderQueue = value; }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) keywords.UnionWith(value); } }

        /// <summary>
        /// A name that was only set on this material counts as present here, while Unity's
        /// HasProperty asks the shader alone.
        /// </summary>
        public bool HasProperty(string name) =>
            floats.ContainsKey(name) || colors.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name)
            || (shader != null && shader.FindPropertyIndex(name) >= 0);
        public bool HasTexture(string name) => textures.ContainsKey(name);

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;
        public void SetInt(string name, int value) => floats[name] = value;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : name == "_Color" ? Color.white : Color.clear;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : Vector2.one;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public class Mesh : Object
    {
        public Mesh() { }

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount => vertices.Length;

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.one);
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
            // An assigned bounds is dropped, and the getter always recomputes it from the vertices
            // (an empty mesh gives a unit box at the origin), while Unity keeps the assigned
            // value.
            set { }
        }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);

        /// <summary>
        /// mergeSubMeshes and each instance's subMeshIndex are ignored: all triangles go into one
        /// list, offset by the vertices before them (a second mesh's index 0 becomes the first
        /// mesh's vertex count), where Unity can keep them as separate submeshes.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var vs = new List<Vector3>();
            var ts = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                var baseIndex = vs.Count;
                vs.AddRange(c.mesh.vertices.Select(v => useMatrices ? c.transform.MultiplyPoint3x4(v) : v));
                ts.AddRange(c.mesh.triangles.Select(i => i + baseIndex));
            }
            vertices = vs.ToArray();
            triangles = ts.ToArray();
        }
    }

    public struct CombineInstance
    {
        Matrix4x4 m_transform;
        bool set;

        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get => set ? m_transform : Matrix4x4.identity; set { m_transform = value; set = true; } }
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public class AudioClip : Object
    {
        float[] data = new float[0];

        internal AudioClip() { }

        public float length => frequency > 0 && channels > 0 ? (float)samples / frequency : 0;
        public int samples { get; internal set; }
        public int channels { get; internal set; } = 2;
        public int frequency { get; internal set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool GetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                var k = offsetSamples * channels + i;
                buffer[i] = k < data.Length ? data[k] : 0;
            }
            return true;
        }

        /// <summary>A clip with the length a WAV file's header gives; other formats are read with Debian's ffprobe
        /// (a file it cannot read: length 0).</summary>
        internal static AudioClip FromBytes(string name, byte[] bytes)
        {
            // Only the format numbers are read and no samples are stored, so GetData on a clip
            // made here fills zeros, unlike Unity, which gives the decoded audio.
            var clip = new AudioClip { name = name };
            try
            {
                if (bytes != null && bytes.Length >= 44 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF")
                {
                    int pos = 12;
                    int byteRate = 0, block = 1;
                    while (pos + 8 <= bytes.Length)
                    {
                        var id = Encoding.ASCII.GetString(bytes, pos, 4);
                        var size = BitConverter.ToInt32(bytes, pos + 4);
                        if (id == "fmt ")
                        {
                            clip.channels = BitConverter.ToInt16(bytes, pos + 10);
                            clip.frequency = BitConverter.ToInt32(bytes, pos + 12);
                            byteRate = BitConverter.ToInt32(bytes, pos + 16);
                            block = Math.Max(1, (int)BitConverter.ToInt16(bytes, pos + 20));
                        }
                        else if (id == "data")
                        {
                            clip.samples = Math.Min(size, bytes.Length - pos - 8) / block;
                            break;
                        }
                        pos += 8 + size + (size & 1);
                    }
                }
                else if (bytes != null && bytes.Length > 0)
                    Probe(clip, bytes);
            }
            catch (Exception)
            {
            }
            return clip;
        }

        /// <summary>Channels, frequency and samples of the first audio stream, from ffprobe on a copy of the bytes.</summary>
        static void Probe(AudioClip clip, byte[] bytes)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, bytes);
                var output = StandIn.Ffprobe.Run("-select_streams a:0 -show_entries stream=channels,sample_rate:format=duration", path);
                var values = output.Split('\n').Select(l => l.Trim().Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                    .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1]);
                if (!values.TryGetValue("channels", out var channels) || !values.TryGetValue("sample_rate", out var rate)
                    || !values.TryGetValue("duration", out var duration))
                    return;
                clip.channels = int.Parse(channels);
                clip.frequency = int.Parse(rate);
                clip.samples = (int)Math.Round(double.Parse(duration, System.Globalization.CultureInfo.InvariantCulture) * clip.frequency);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; this.name = name; }

        public string text
        {
            get
            {
                var b = m_bytes;
                if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
                return Encoding.UTF8.GetString(b);
            }
        }

        public byte[] bytes => m_bytes;
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            StandIn.Player.Created(so);
            return so;
        }
    }
}
