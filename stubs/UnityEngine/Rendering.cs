// Stand-in for the Unity engine's renderers, camera, lights, audio and particles: each keeps its
// state as the game sets it (colour, sprite, text, volume, playing) with nothing drawn or heard.
// Camera maps screen to world points with orthographic maths on the fixed Screen size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material material = new Material((Shader)null);
        public Material sharedMaterial { get { return material; } set { material = value; } }
        /// <summary>
        /// Gives enabled and active in the hierarchy, with no camera or culling test, unlike Unity,
        /// where isVisible is true only while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// A zero-size box at the transform's position, unlike Unity, which gives the world-space
        /// box around the drawn mesh.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public SpriteDrawMode drawMode;
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = sprite.bounds;
                var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(local.max));
                b.Encapsulate(transform.TransformPoint(new Vector3(local.min.x, local.max.y)));
                b.Encapsulate(transform.TransformPoint(new Vector3(local.max.x, local.min.y)));
                return b;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public bool loop;
        public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, value); } }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
        public void SetPositions(Vector3[] newPositions) { positions = (Vector3[])newPositions.Clone(); }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object { }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public FontStyle fontStyle;
        public Font font;
    }

    public enum LightType { Spot, Directional, Point }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
        public Color color = Color.white;
        public LightType type = LightType.Point;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float depth;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        public int cullingMask = -1;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().Where(c => c.CompareTag("MainCamera")).OrderBy(c => c.depth).FirstOrDefault(); }
        }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            // Orthographic maths is used even when orthographic is false, unlike Unity, which
            // projects through the perspective frustum for such cameras.
            Vector3 offset = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
            return transform.position + transform.rotation * offset;
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { Rect p = pixelRect; return new Vector3((s.x - p.x) / p.width, (s.y - p.y) / p.height, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { Rect p = pixelRect; return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] private float startedAt = -1f;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;

        public bool isPlaying
        {
            get { return startedAt >= 0f && clip != null && (loop || Time.realtimeSinceStartup - startedAt < clip.length / Math.Max(pitch, 0.01f)); }
        }
        public void Play() { startedAt = Time.realtimeSinceStartup; }
        public void PlayDelayed(float delay) { startedAt = Time.realtimeSinceStartup + delay; }
        public void Stop() { startedAt = -1f; }
        /// <summary>
        /// Pause clears the start like Stop, and UnPause restarts from the beginning, unlike Unity,
        /// which keeps the playback position and resumes from it.
        /// </summary>
        public void Pause() { startedAt = -1f; }
        public void UnPause() { Play(); }
        public void PlayOneShot(AudioClip shot) { PlayOneShot(shot, 1f); }
        /// <summary>
        /// Plays nothing and leaves isPlaying untouched, unlike Unity, which plays the clip on top
        /// of whatever the source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip shot, float volumeScale) { }
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] private float startedAt = Time.time; // plays on awake
        private MainModule mainModule = new MainModule { duration = 1f, startLifetime = 1f };
        private EmissionModule emissionModule = new EmissionModule { enabled = true };

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
        public class MainModule
        {
            public float duration;
            public bool loop;
            public MinMaxCurve startLifetime;
            public MinMaxCurve startSpeed;
            public MinMaxCurve startSize;
            public MinMaxGradient startColor = Color.white;
            public float simulationSpeed = 1f;
        }
        public class EmissionModule
        {
            public bool enabled;
            public MinMaxCurve rateOverTime;
        }

        public MainModule main { get { return mainModule; } }
        public EmissionModule emission { get { return emissionModule; } }
        public bool isPlaying { get { return IsAlive(); } }
        public bool isStopped { get { return !IsAlive(); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { startedAt = Time.time; }
        public void Stop() { Stop(true); }
        /// <summary>
        /// IsAlive turns false at once, unlike Unity, whose default Stop only halts emission and
        /// keeps the system alive until its particles die.
        /// </summary>
        public void Stop(bool withChildren) { startedAt = -1f; }
        public void Clear() { }
        public bool IsAlive() { return IsAlive(true); }
        /// <summary>Alive while playing: for the duration and the particles' lifetime, or while it loops.</summary>
        public bool IsAlive(bool withChildren)
        {
            if (startedAt < 0f) return false;
            return mainModule.loop || Time.time - startedAt < mainModule.duration + mainModule.startLifetime.constant;
        }
    }
}

namespace UnityEngine
{
    // Stand-in for the immediate-mode GUI: the style state is kept, nothing is drawn.
    public class GUIStyle { public int fontSize; public FontStyle fontStyle; public TextAnchor alignment; }
    public class GUISkin { public GUIStyle label = new GUIStyle(); public GUIStyle button = new GUIStyle(); }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static void Label(Rect position, string text) { }
    }
}

namespace UnityEngine
{
    // Stand-in for the legacy Animation component: it records which clip plays; nothing moves.
    public sealed class Animation : Behaviour
    {
        private string playing;
        private float startedAt;
        public float clipLength = 0.5f;
        public bool isPlaying { get { return playing != null && Time.time - startedAt < clipLength; } }
        public bool IsPlaying(string name) { return isPlaying && playing == name; }
        /// <summary>
        /// Any name is accepted, returns true and lasts clipLength, unlike Unity, which returns
        /// false for a missing clip and uses that clip's own length.
        /// </summary>
        public bool Play(string animation) { playing = animation; startedAt = Time.time; return true; }
        public bool Play() { return Play("default"); }
        public void Stop() { playing = null; }
    }
}
