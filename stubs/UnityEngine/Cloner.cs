// Stand-in for Unity's Object.Instantiate: clones a whole hierarchy, copies each component's
// serialized fields (public or [SerializeField] on game types; the built-in stand-ins' own state),
// remaps references that point inside the original to the clone, copies lists and arrays, and
// leaves everything else at its initial value, as Unity's serialization does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> FieldCache = new Dictionary<Type, List<FieldInfo>>();

        public static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(srcGo, map);
            foreach (var pair in map)
                if (pair.Key is Component sc && !(sc is Transform) || pair.Key is Transform)
                    CopyFields(pair.Key, pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            root._activeSelf = srcGo._activeSelf;
            if (parent != null) root.transform.SetParent(parent, worldStays);
            root._isAsset = false;
            Engine.RefreshLifecycle(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true) { tag = src.tag };
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc._go = go;
                go._components.Add(cc);
                map[c] = cc;
            }
            foreach (var ch in src.transform._children)
            {
                if (ch._destroyed) continue;
                var cgo = CloneTree(ch.gameObject, map);
                Engine.Roots.Remove(cgo);
                cgo._isAsset = false;
                cgo.transform._parent = go.transform;
                go.transform._children.Add(cgo.transform);
            }
            return go;
        }

        static List<FieldInfo> Fields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var list)) return list;
                list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool builtin = t.Assembly == StubAssembly;
                    bool core = t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                                || t == typeof(Transform) || t == typeof(RectTransform);
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly && !builtin) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        // Fields whose type name starts with UnityEvent are skipped, so the
                        // clone's events keep their initial value. Unity serializes UnityEvent
                        // fields and gives the clone copies of their persistent listeners.
                        if (f.FieldType.Name.StartsWith("UnityEvent")) continue;
                        bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                        if (core ? !f.IsDefined(typeof(SerializeField), false) || t == typeof(Object)
                                 : builtin ? false : !serialized || !Serializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                return FieldCache[type] = list;
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == StubAssembly && t.IsValueType) return true;
            return t.IsSerializable && !t.IsGenericType && !typeof(IDictionary).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                if (f.IsInitOnly && f.FieldType.IsValueType) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
                return list;
            }
            // A class value gets its own copy only when it is [Serializable], has a parameterless
            // constructor, lies outside this assembly and sits at depth below 7. Otherwise the
            // clone keeps a reference to the original's instance, whereas in Unity each serialized
            // class value in the clone is a separate copy.
            if (t.IsSerializable && depth < 7 && t.GetConstructor(Type.EmptyTypes) != null && t.Assembly != StubAssembly)
            {
                var copy = Activator.CreateInstance(t);
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }
}
