// Stand-in for Unity's object cloning behind Object.Instantiate (Unity engine).
// Rules:
// - A GameObject is cloned with its whole hierarchy: name (the root gets "(Clone)"), activeSelf,
//   layer, local position/rotation/scale, and every component.
// - Every instance field of a component is copied (public or private, inherited; not static, not
//   readonly, not [NonSerialized]); Behaviour.enabled is copied too. The engine's own bookkeeping
//   (Object/Component/MonoBehaviour internals) is not.
// - A value that is a UnityEngine.Object inside the cloned hierarchy is remapped to its copy; other
//   Objects (prefabs, assets) stay as references. Primitives, strings, enums and structs are copied.
// - Plain classes/structs marked [Serializable] (e.g. ItemDrop.ItemData, Piece.Requirement) are
//   deep-copied per instance by the same rules; arrays and List<T> are copied element by element.
// - Other class values (Dictionary, HashSet, delegates, classes without [Serializable]): the clone
//   keeps what its own constructor / field initializer made (so no two instances share a
//   collection); when that is null, the source's reference is shared (a shallow copy). Elements of
//   arrays/lists of such classes are shared references.
// - Awake runs for the clone right away when it is active in the hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static partial class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject Clone(GameObject srcGo, Transform parent, bool worldPositionStays, Vector3? pos, Quaternion? rot)
        {
            if (srcGo == null) return null;

            var map = new Dictionary<Object, Object>(RefComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CloneTree(srcGo, map, pairs);
            root.m_name = srcGo.m_name + "(Clone)";

            Transform st = srcGo.m_transform, rt = root.m_transform;
            if (parent != null)
            {
                rt.m_parent = parent;
                parent.m_children.Add(rt);
            }
            if (pos.HasValue)
            {
                rt.position = pos.Value;
                rt.rotation = rot ?? Quaternion.identity;
            }
            else if (parent == null || worldPositionStays)
            {
                rt.rotation = st.rotation;
                rt.position = st.position;
            }
            // else: local values already copied

            var deepMap = new Dictionary<object, object>(RefComparer.Instance);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, deepMap);

            if (root.activeInHierarchy) EngineLoop.ApplyActivation(root, new HashSet<GameObject>());
            return root;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.m_name);
            dst.m_activeSelf = src.m_activeSelf;
            dst.layer = src.layer;
            map[src] = dst;
            Transform st = src.m_transform, dt = dst.m_transform;
            dt.m_localPosition = st.m_localPosition;
            dt.m_localRotation = st.m_localRotation;
            dt.m_localScale = st.m_localScale;
            map[st] = dt;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachClonedComponent(copy);
                if (copy is Behaviour b) b.m_enabled = ((Behaviour)c).m_enabled;
                if (copy is MonoBehaviour mb) EngineLoop.RegisterBehaviour(mb);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in st.m_children)
            {
                if (child.m_destroyed) continue;
                var kid = CloneTree(child.m_gameObject, map, pairs);
                kid.m_transform.m_parent = dt;
                dt.m_children.Add(kid.m_transform);
            }
            return dst;
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                               && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    list.Add(f);
                }
            }
            fs = list.ToArray();
            s_fields[type] = fs;
            return fs;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Dictionary<object, object> deepMap)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var sv = f.GetValue(src);
                var v = CopyValue(sv, map, deepMap, 0);
                if (!ReferenceEquals(v, Skip)) f.SetValue(dst, v);
                else if (f.GetValue(dst) == null) f.SetValue(dst, sv); // nothing of its own: share
            }
        }

        private static bool IsPlainSerializable(Type t) =>
            t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && typeof(IEnumerable).IsAssignableFrom(t))
            && !(t.Namespace != null && t.Namespace.StartsWith("System"));

        private static object CopyValue(object v, Dictionary<Object, Object> map, Dictionary<object, object> deepMap, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (depth > 32) return Skip;
            if (t.IsValueType)
            {
                if (t.Namespace == "UnityEngine" || !IsPlainSerializable(t)) return v;
                object boxed = v; // a boxed copy
                object copy = RuntimeHelpers_Copy(boxed);
                foreach (var f in SerializedFields(t))
                {
                    var fv = CopyValue(f.GetValue(boxed), map, deepMap, depth + 1);
                    if (!ReferenceEquals(fv, Skip)) f.SetValue(copy, fv);
                }
                return copy;
            }
            if (deepMap.TryGetValue(v, out var done)) return done;
            if (t.IsArray)
            {
                var arr = (Array)v;
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                deepMap[v] = copy;
                for (int i = 0; i < arr.Length; i++)
                {
                    var sv = arr.GetValue(i);
                    var ev = CopyValue(sv, map, deepMap, depth + 1);
                    copy.SetValue(ReferenceEquals(ev, Skip) ? sv : ev, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, list.Count);
                deepMap[v] = copy;
                foreach (var e in list)
                {
                    var ev = CopyValue(e, map, deepMap, depth + 1);
                    copy.Add(ReferenceEquals(ev, Skip) ? e : ev);
                }
                return copy;
            }
            if (IsPlainSerializable(t))
            {
                object copy;
                try { copy = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { copy = FormatterServices.GetUninitializedObject(t); }
                deepMap[v] = copy;
                foreach (var f in SerializedFields(t))
                {
                    var sv = f.GetValue(v);
                    var fv = CopyValue(sv, map, deepMap, depth + 1);
                    if (!ReferenceEquals(fv, Skip)) f.SetValue(copy, fv);
                    else if (f.GetValue(copy) == null) f.SetValue(copy, sv);
                }
                return copy;
            }
            return Skip;
        }

        private static object RuntimeHelpers_Copy(object boxedStruct)
        {
            // Copy a boxed struct into a new box so field sets do not touch the source.
            var t = boxedStruct.GetType();
            var copy = FormatterServices.GetUninitializedObject(t);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(copy, f.GetValue(boxedStruct));
            return copy;
        }
    }

    internal sealed partial class RefComparer : IEqualityComparer<object>, IEqualityComparer<Object>
    {
        public static readonly RefComparer Instance = new RefComparer();
        bool IEqualityComparer<object>.Equals(object a, object b) => ReferenceEquals(a, b);
        int IEqualityComparer<object>.GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        bool IEqualityComparer<Object>.Equals(Object a, Object b) => ReferenceEquals(a, b);
        int IEqualityComparer<Object>.GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }
}
