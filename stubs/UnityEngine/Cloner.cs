// Stand-in for the Unity engine's Instantiate: clones a whole hierarchy with its components, copying serialized fields
// and remapping references inside the clone, as Unity does for prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        private static readonly Assembly StubAssembly = typeof(Object).Assembly;

        /// <summary>With a pose, the clone's root is put at that world position and rotation before Awake/OnEnable run.</summary>
        public static Object Clone(Object original, Transform parent, (Vector3 position, Quaternion rotation)? pose = null)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                Engine.CallMessage(copy, "Awake");
                Engine.CallMessage(copy, "OnEnable");
                return copy;
            }
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            Engine.BeginSuspend();
            GameObject clone;
            try
            {
                clone = CloneTree(srcGo, parent, map);
                clone.name = srcGo.name + "(Clone)";
                if (pose.HasValue) { clone.transform.position = pose.Value.position; clone.transform.rotation = pose.Value.rotation; }
                foreach (KeyValuePair<object, object> pair in map.ToList())
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            }
            finally { Engine.EndSuspend(); }
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            map[src] = go;
            if (src.transform is RectTransform srt)
            {
                var rt = go.AddComponent<RectTransform>();
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta;
            }
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (parent != null) go.transform.SetParent(parent, false);
            if (!src.activeSelf) go.SetActive(false);
            foreach (Component c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                Component cc = go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
                map[c] = cc;
            }
            foreach (Transform child in src.transform.children.ToList()) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        private static bool IsSerialized(FieldInfo f, bool stubType)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return stubType || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool stubType = t.Assembly == StubAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f, stubType)) continue;
                    // UnityEvent fields are skipped, so the clone keeps the event its own
                    // constructor built and loses the original's listeners, while Unity's
                    // Instantiate copies an event's persistent listeners.
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Array arr)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            if (t.IsValueType || t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = t.IsValueType ? System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(v) : Activator.CreateInstance(t, true);
                // Every instance field of a serializable class or struct is copied here, private
                // ones included, whereas Unity serializes only the public or SerializeField fields
                // of such types.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsStatic && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(v), map));
                return copy;
            }
            // A value of any other class is handed over as the same reference, so the clone and
            // the original share it; Unity does not serialize such a field at all.
            return v;
        }
    }
}
