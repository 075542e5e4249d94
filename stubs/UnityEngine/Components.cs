// Stand-in for UnityEngine's built-in components: Camera (with its screen/world maths), Light, Renderer and
// its kinds, MeshFilter, colliders (bounds for Physics.Raycast), Rigidbody, Animation, Animator, AudioSource,
// AudioListener, Canvas, ReflectionProbe. Plain: they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

    public enum LightShadows { None, Hard, Soft }

    public enum ReceiveGI { Lightmaps = 1 }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        public static Camera main =>
            Player.FindObjects(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public static Camera[] allCameras => Player.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray();

        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        /// <summary>
        /// Setting aspect does nothing in this stub. In Unity, an assigned ratio replaces the one
        /// worked out from the pixel size until ResetAspect is called.
        /// </summary>
        public float aspect { get => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1; set { } }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            renderingPath = other.renderingPath;
            targetDisplay = other.targetDisplay;
            targetTexture = other.targetTexture;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            rect = other.rect;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        float HalfHeight(float distance) => orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>A ray from the camera through a screen point (pixels, origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            var v = ScreenToViewportPoint(p);
            return ViewportPointToRay(v);
        }

        public Ray ScreenPointToRay(Vector2 p) => ScreenPointToRay((Vector3)p);

        public Ray ViewportPointToRay(Vector3 v)
        {
            float x = v.x * 2 - 1, y = v.y * 2 - 1;
            var t = transform;
            if (orthographic)
            {
                var o = t.position + t.right * (x * orthographicSize * aspect) + t.up * (y * orthographicSize);
                return new Ray(o, t.forward);
            }
            var h = HalfHeight(1);
            var dir = t.forward + t.right * (x * h * aspect) + t.up * (y * h);
            // The ray starts at the camera's own position here, while Unity's ScreenPointToRay and
            // ViewportPointToRay rays start on the near clip plane.
            return new Ray(t.position, dir);
        }

        /// <summary>
        /// The camera's rect is ignored, so viewport coordinates are taken over the whole screen or
        /// target texture. Unity measures them within the camera's rect, so the two differ for a
        /// camera that does not fill the screen.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Math.Max(1, pixelWidth), p.y / Math.Max(1, pixelHeight), p.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var local = transform.InverseTransformPoint(w);
            var s = transform.lossyScale;
            local = Vector3.Scale(local, s);
            var z = local.z;
            var h = HalfHeight(orthographic ? 1 : Math.Abs(z) < 1e-6f ? 1e-6f : z);
            if (orthographic) h = orthographicSize;
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float x = v.x * 2 - 1, y = v.y * 2 - 1, h = HalfHeight(v.z);
            var t = transform;
            return t.position + t.forward * v.z + t.right * (x * h * aspect) + t.up * (y * h);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public float spotAngle { get; set; } = 30;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1;
        public int cullingMask { get; set; } = -1;
    }

    public class Renderer : Component
    {
        /// <summary>Unity's built-in Default-Material (Standard shader: white, no main texture), one asset shared by the renderers that hold it.</summary>
        internal static readonly Material DefaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material", mainTexture = null, color = Color.white };

        List<Material> m_materials = new List<Material>();

        public bool enabled { get; set; } = true;
        public bool isPartOfStaticBatch => false;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
        public int realtimeLightmapIndex { get; set; } = -1;

        [NonSerialized] HashSet<Material> own = new HashSet<Material>();

        HashSet<Material> Own => own ??= new HashSet<Material>();

        Material Instance(int i)
        {
            var m = m_materials[i];
            if (m == null || Own.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            Own.Add(copy);
            return m_materials[i] = copy;
        }

        public Material sharedMaterial
        {
            get => m_materials.Count > 0 ? m_materials[0] : null;
            set
            {
                if (m_materials.Count == 0) m_materials.Add(value);
                else m_materials[0] = value;
            }
        }

        /// <summary>The renderer's own copy of its first material (made on first use, as Unity does).</summary>
        public Material material
        {
            get
            {
                if (m_materials.Count == 0) m_materials.Add(DefaultMaterial);
                return Instance(0);
            }
            set
            {
                sharedMaterial = value;
                if (value != null) Own.Add(value);
            }
        }

        public Material[] sharedMaterials { get => m_materials.ToArray(); set => m_materials = (value ?? new Material[0]).ToList(); }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Count; i++) Instance(i);
                return m_materials.ToArray();
            }
            set
            {
                m_materials = (value ?? new Material[0]).ToList();
                Own.UnionWith(m_materials.Where(m => m != null));
            }
        }
    }

    /// <summary>A mesh renderer of the scene or a prefab: it holds the Default-Material until it is given another.</summary>
    public class MeshRenderer : Renderer
    {
        public MeshRenderer() => sharedMaterial = DefaultMaterial;
        public ReceiveGI receiveGI { get; set; } = ReceiveGI.Lightmaps;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < points.Length) points[index] = position; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get; set; }

        /// <summary>The collider's box in its own space.</summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>
        /// This box is given whatever the collider's enabled state or the object's activity. Unity
        /// returns an empty bounding box when the collider or its game object is disabled.
        /// </summary>
        public Bounds bounds => Physics.WorldBounds(transform, LocalBounds);
    }

    public class PhysicMaterial : Object { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds
        {
            get
            {
                var s = Vector3.one * radius * 2;
                s[direction] = Math.Max(height, radius * 2);
                return new Bounds(center, s);
            }
        }
    }

    public class MeshCollider : Collider
    {
        internal Vector3? planeSize;

        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds =>
            sharedMesh != null && sharedMesh.vertexCount > 0 ? sharedMesh.bounds
            : planeSize != null ? new Bounds(Vector3.zero, planeSize.Value)
            : GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.one);
    }

    public class Collider2D : Behaviour
    {
    }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public float drag { get; set; }
        /// <summary>
        /// Writing position moves the transform at once in this stub. Unity applies a Rigidbody
        /// position write to the transform only after the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60;
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1;
        public float length => clip != null ? clip.length : 0;
        public bool enabled { get; set; }
    }

    /// <summary>Legacy animation: keeps its clips and which one plays; nothing moves.</summary>
    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        string playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying => playing != null;

        public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
        /// <summary>
        /// With no clip set, this stub falls back to the first state's name. Unity plays only the
        /// default clip and returns false when there is none.
        /// </summary>
        public bool Play() { playing = clip != null ? clip.name : states.FirstOrDefault()?.name; return playing != null; }
        public void Stop() => playing = null;
        /// <summary>
        /// Sample has an empty body here, so nothing is evaluated. Unity applies the current state
        /// of every enabled animation to the object.
        /// </summary>
        public void Sample() { }
        public System.Collections.IEnumerator GetEnumerator() => states.GetEnumerator();
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1;
        /// <summary>
        /// Update has an empty body in this stub, while Unity's Animator.Update evaluates the
        /// controller by the given time step.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    /// <summary>Holds the clip and its settings; playing only marks it playing (no sound, no clock).</summary>
    public class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        /// <summary>An AudioMixerGroup (UnityEngine.Audio, the packages' stand-in).</summary>
        public Object outputAudioMixerGroup { get; set; }
        /// <summary>
        /// Nothing advances time, so after Play this stays true until Stop or disabling. In Unity
        /// it turns false once a clip that does not loop has finished.
        /// </summary>
        public bool isPlaying => playing && enabled && gameObject != null && gameObject.activeInHierarchy;

        void OnEnable()
        {
            if (playOnAwake && clip != null) playing = true;
        }

        void OnDisable() => playing = false;

        public void Play() => playing = true;
        public void Stop() { playing = false; time = 0; }

        /// <summary>
        /// The buffer is always filled with zeros here. Unity fills it with the source's current
        /// output samples for that channel.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public Canvas rootCanvas => transform.parent?.GetComponentInParent<Canvas>()?.rootCanvas ?? this;
    }

    public class ReflectionProbe : Behaviour
    {
        public Rendering.ReflectionProbeMode mode { get; set; }
        public Rendering.ReflectionProbeRefreshMode refreshMode { get; set; }
        public Rendering.ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public Vector3 size { get; set; } = new Vector3(10, 10, 10);
        public Vector3 center { get; set; }
        public float intensity { get; set; } = 1;
        public int resolution { get; set; } = 128;
    }
}
