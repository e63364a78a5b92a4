// Stand-in for Unity's prefab assets: builds a prefab (a GameObject outside the scene) from a
// small JSON file. By default every serialized reference field (public or [SerializeField], of a
// UnityEngine.Object type) gets a blank child named after the field carrying that component, a
// list or array left null gets a few blank elements, a field of a game type held by an ancestor
// points at that ancestor, and a `_pref…` field gets a separate prefab asset. The file adds only:
//   { "type": "RootComponent", "nodes": { "path/of/field": { "add": ["Type"], "children": 2,
//     "count": 6, "ref": "other/path", "active": false, "set": { "field": value } } } }
// where a path is the chain of field-named children from the root ("" is the root); "active" on a
// list applies to its elements, and a sprite is set by its name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
    public static class PrefabLoader
    {
        const int DefaultListSize = 4, MaxDepth = 8;
        static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        public static Type FindType(string name)
        {
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(name, out var t)) return t;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                    if (t != null) break;
                }
                return TypeCache[name] = t ?? throw new ArgumentException("Unknown component type " + name);
            }
        }

        /// <summary>Builds the prefab described by a JSON file.</summary>
        public static GameObject LoadFile(string file) => Build(Path.GetFileNameWithoutExtension(file), JsonMapper.ToObject(File.ReadAllText(file)));

        public static GameObject Build(string name, JsonData spec)
        {
            var nodes = new Dictionary<string, JsonData>();
            if (spec.Keys.Contains("nodes"))
                foreach (var k in spec["nodes"].Keys) nodes[k] = spec["nodes"][k];
            var root = GameObject.CreateAsset(name);
            var type = (string)spec["type"] == "GameObject" ? typeof(GameObject) : FindType((string)spec["type"]);
            var built = new Dictionary<string, GameObject> { [""] = root };
            var refs = new List<(Component owner, FieldInfo f, string target)>();
            Populate(root, type, "", nodes, built, refs, 0);
            foreach (var (owner, f, target) in refs)
            {
                if (!built.TryGetValue(target, out var go)) throw new ArgumentException($"{name}: no node {target}");
                f.SetValue(owner, As(go, f.FieldType));
            }
            foreach (var pair in nodes)
                if (pair.Value.Keys.Contains("active") && built.TryGetValue(pair.Key, out var go))
                    go._activeSelf = (bool)pair.Value["active"];
                else if (pair.Value.Keys.Contains("active")) // a list: its elements
                    for (int i = 0; built.TryGetValue(pair.Key + i, out var el); i++) el._activeSelf = (bool)pair.Value["active"];
            return root;
        }

        static object As(GameObject go, Type t) =>
            t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t) ? go.transform : (object)go.GetComponent(t) ?? go.AddComponent(t);

        static void Populate(GameObject go, Type type, string path, Dictionary<string, JsonData> nodes,
            Dictionary<string, GameObject> built, List<(Component, FieldInfo, string)> refs, int depth)
        {
            nodes.TryGetValue(path, out var spec);
            var comps = new List<Component>();
            if (type != null && type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type)) comps.Add(go.GetComponent(type) ?? go.AddComponent(type));
            if (spec != null && spec.Keys.Contains("add"))
                foreach (JsonData t in spec["add"]) comps.Add(go.AddComponent(FindType((string)t)));
            if (spec != null && spec.Keys.Contains("children"))
            {
                var ch = spec["children"];
                int n = ch.IsInt ? (int)ch : ch.Count;
                for (int i = 0; i < n; i++)
                {
                    var c = new GameObject(ch.IsInt ? go.name + i : (string)ch[i]);
                    c.transform.SetParent(go.transform, false);
                    built[Join(path, c.name)] = c;
                    Populate(c, null, Join(path, c.name), nodes, built, refs, depth + 1);
                }
            }
            if (spec != null && spec.Keys.Contains("set"))
                foreach (var k in spec["set"].Keys) SetValue(comps.Count > 0 ? comps : go.GetComponents<Component>().ToList(), k, spec["set"][k]);
            // "ref" may also point an engine component's field (a ScrollRect's m_Content) at a node.
            foreach (var comp in comps)
                for (var t = comp.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    if (t.Assembly == typeof(Object).Assembly)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (nodes.TryGetValue(Join(path, f.Name), out var r) && r.Keys.Contains("ref")) refs.Add((comp, f, (string)r["ref"]));
            // Generated reference fields stop at MaxDepth levels below the root, so types that
            // refer to one another in a cycle end with their deeper fields left as they were; a
            // real Unity prefab holds only what was assigned in the editor and has no such
            // cut-off.
            if (depth >= MaxDepth) return;
            foreach (var comp in comps)
                foreach (var f in SerializedRefFields(comp.GetType()))
                {
                    string fpath = Join(path, f.Name);
                    nodes.TryGetValue(fpath, out var fspec);
                    if (fspec != null && fspec.Keys.Contains("ref")) { refs.Add((comp, f, (string)fspec["ref"])); continue; }
                    var ft = f.FieldType;
                    var elem = ElementType(ft);
                    if (elem != null)
                    {
                        var current = f.GetValue(comp) as IList;
                        int count = fspec != null && fspec.Keys.Contains("count") ? (int)fspec["count"] : current == null ? DefaultListSize : 0;
                        if (current != null && count == 0) continue;
                        var items = new List<object>();
                        for (int i = 0; i < count; i++) items.Add(MakeNode(go, elem, f.Name + i, Join(path, f.Name + i), nodes, built, refs, depth));
                        if (ft.IsArray)
                        {
                            var arr = Array.CreateInstance(elem, count);
                            for (int i = 0; i < count; i++) arr.SetValue(items[i], i);
                            f.SetValue(comp, arr);
                        }
                        else
                        {
                            var list = current ?? (IList)Activator.CreateInstance(ft);
                            list.Clear();
                            foreach (var it in items) list.Add(it);
                            f.SetValue(comp, list);
                        }
                        continue;
                    }
                    if (f.GetValue(comp) is Object existing && existing) continue;
                    var owner = Ancestor(go, ft);
                    if (owner != null && fspec == null) { f.SetValue(comp, owner); continue; }
                    f.SetValue(comp, MakeNode(go, ft, f.Name, fpath, nodes, built, refs, depth));
                }
        }

        static object MakeNode(GameObject parent, Type t, string name, string path, Dictionary<string, JsonData> nodes,
            Dictionary<string, GameObject> built, List<(Component, FieldInfo, string)> refs, int depth)
        {
            GameObject c;
            // Whether a generated object becomes a separate asset or a child depends only on its
            // field name starting with "_pref" or "pref", not on its type; in Unity a field points
            // at whatever object was assigned to it.
            if (name.StartsWith("_pref") || name.StartsWith("pref"))
                c = GameObject.CreateAsset(name);
            else
            {
                c = new GameObject(name);
                c.transform.SetParent(parent.transform, false);
            }
            built[path] = c;
            Populate(c, t, path, nodes, built, refs, depth + 1);
            return As(c, t);
        }

        /// <summary>A game component of this type on an ancestor (StagePnl._main is the MainUI it sits in).</summary>
        static object Ancestor(GameObject go, Type t)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly) return null;
            for (var tr = go.transform; tr != null; tr = tr.parent)
            {
                var c = tr.gameObject.GetComponent(t);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>Sets a plain field or property ("set" in a node) on the first component that has it.</summary>
        static void SetValue(List<Component> comps, string member, JsonData value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var c in comps)
                for (var t = c.GetType(); t != null; t = t.BaseType)
                {
                    var f = t.GetField(member, flags | BindingFlags.DeclaredOnly);
                    if (f != null) { f.SetValue(c, Convert(value, f.FieldType)); return; }
                    var p = t.GetProperty(member, flags | BindingFlags.DeclaredOnly);
                    if (p != null && p.CanWrite) { p.SetValue(c, Convert(value, p.PropertyType)); return; }
                }
            throw new ArgumentException("no member " + member);
        }

        static object Convert(JsonData v, Type t)
        {
            if (v == null) return null;
            if (t == typeof(string)) return (string)v;
            if (t == typeof(bool)) return (bool)v;
            if (t.IsEnum) return v.IsString ? Enum.Parse(t, (string)v) : Enum.ToObject(t, (int)v);
            if (t == typeof(Vector2)) return new Vector2(F(v[0]), F(v[1]));
            if (t == typeof(Vector3)) return new Vector3(F(v[0]), F(v[1]), v.Count > 2 ? F(v[2]) : 0);
            if (t == typeof(Vector2Int)) return new Vector2Int((int)v[0], (int)v[1]);
            if (t == typeof(Color)) return new Color(F(v[0]), F(v[1]), F(v[2]), v.Count > 3 ? F(v[3]) : 1);
            if (t == typeof(Sprite)) return Sprite.Blank((string)v);
            if (t.IsPrimitive) return System.Convert.ChangeType(v.IsString ? (string)v : v.ToJson(), t, System.Globalization.CultureInfo.InvariantCulture);
            var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments().FirstOrDefault();
            var items = Enumerable.Range(0, v.Count).Select(i => Convert(v[i], elem)).ToList();
            if (t.IsArray) { var a = Array.CreateInstance(elem, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
            var list = (IList)Activator.CreateInstance(t);
            foreach (var it in items) list.Add(it);
            return list;
        }

        static float F(JsonData v) => v.IsString ? float.Parse((string)v) : (float)System.Convert.ToDouble(v.ToJson(), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The element type of an array or List, else null.</summary>
        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static string Join(string a, string b) => a.Length == 0 ? b : a + "/" + b;

        static IEnumerable<FieldInfo> SerializedRefFields(Type type)
        {
            var seen = new HashSet<string>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || !seen.Add(f.Name)) continue;
                    var ft = f.FieldType;
                    var elem = ElementType(ft) ?? ft;
                    if (typeof(Object).IsAssignableFrom(elem) && (elem == typeof(GameObject) || typeof(Component).IsAssignableFrom(elem)))
                        yield return f;
                }
            }
        }
    }
}
