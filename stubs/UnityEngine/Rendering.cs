// Stand-in for the Unity engine's rendering and animation components (Color32, Material, Mesh, Renderer, SpriteRenderer, MeshFilter, MeshRenderer,
// Animator, VisualEffect):
// data holders that keep what the scripts set; nothing is drawn or animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        private static byte ToByte(float v) => (byte)Mathf.Round(Mathf.Clamp01(v) * 255f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private Material() { } // placeholder assets (StandIn.Placeholders) are made through this
        public Material(Material source)
        {
            if (source is null) return;
            name = source.name;
            foreach (KeyValuePair<string, float> f in source.floats) floats[f.Key] = f.Value;
        }
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    /// <summary>Geometry kept as set; RecalculateNormals computes the face normals of the triangles into each vertex.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0], normals = new Vector3[0];
        private int[] _triangles = new int[0];
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0 || Array.Exists(t, i => i < 0 || i >= _vertices.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                _triangles = (int[])t.Clone();
            }
        }
        public void Clear() { _vertices = new Vector3[0]; _triangles = new int[0]; normals = new Vector3[0]; }
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                Vector3 a = _vertices[_triangles[i]], b = _vertices[_triangles[i + 1]], c = _vertices[_triangles[i + 2]];
                Vector3 u = b - a, v = c - a, f = new Vector3(u.y * v.z - u.z * v.y, u.z * v.x - u.x * v.z, u.x * v.y - u.y * v.x);
                n[_triangles[i]] += f; n[_triangles[i + 1]] += f; n[_triangles[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    /// <summary>A Component with its own enabled flag, not a Behaviour.</summary>
    public class Renderer : Component
    {
        private Material shared;
        [NonSerialized] private bool instanced; // a clone shares the material, and copies it on its own first read
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>Reading gives this renderer its own copy of the assigned material (once), as Unity does.</summary>
        public Material material
        {
            get
            {
                if (shared is null || instanced) return shared;
                shared = new Material(shared) { name = shared.name + " (Instance)" };
                instanced = true;
                return shared;
            }
            set { shared = value; instanced = false; }
        }

        /// <summary>The world box around what is drawn (a point at the object if nothing is).</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 lo = Vector3.one * float.MaxValue, hi = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
                    lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                    hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    /// <summary>Only named by the game (a using static); no member is used.</summary>
    public sealed class GraphicsBuffer { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        internal override Bounds LocalBounds => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>Not a Unity API: the parameters the controller declares, filled by the host.</summary>
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private RuntimeAnimatorController controller;

        public float speed { get; set; } = 1f;
        /// <summary>Not a Unity API: the state last started with Play (null after a controller change).</summary>
        public string CurrentStateName { get; private set; }

        /// <summary>Changing the controller rebinds the animator: parameter values go back to their defaults.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set { if (ReferenceEquals(controller, value)) return; controller = value; values.Clear(); CurrentStateName = null; }
        }

        public AnimatorControllerParameter[] parameters => controller?.parameters?.ToArray() ?? Array.Empty<AnimatorControllerParameter>();

        /// <summary>A stable hash of the name: the same string always gives the same int.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") h = (h ^ c) * 16777619;
            return (int)h;
        }

        private T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetBool(string name, bool value) => values[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => values[id] = value;

        public void Play(string stateName) => CurrentStateName = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => CurrentStateName = stateName;
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public bool pause { get; set; }
        public void Play() { }
        public void Stop() { }
        public void SetFloat(string name, float f) { }
        public void SetVector4(string name, Vector4 v) { }
    }
}
