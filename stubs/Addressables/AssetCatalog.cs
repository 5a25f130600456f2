// Addressables stand-in: the asset catalog (Assets/catalog.json). Art keys give blank placeholders; a prefab key gives an
// asset tree built from its entry, whose null serialized references are then filled with blank children named after the fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.U2D;

namespace UnityEngine.AddressableAssets
{
    public static class AssetCatalog
    {
        private const int MaxDepth = 8;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Object> s_Built = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        private static readonly HashSet<(Component, string)> s_KeepNull = new HashSet<(Component, string)>();
        // Base classes Unity does not let a GameObject carry as such: like abstract types, fields of these stay null.
        private static readonly HashSet<Type> s_BaseTypes = new HashSet<Type>
        {
            typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Collider), typeof(Renderer)
        };
        private static string s_Path;
        private static JObject s_Catalog;

        private static JObject Catalog
        {
            get
            {
                var path = Path.Combine(Application.dataPath, "catalog.json");
                if (path != s_Path)
                {
                    s_Path = path;
                    s_Catalog = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                    s_Built.Clear();
                }
                return s_Catalog;
            }
        }

        /// <summary>The asset of the key as the type; throws (the operation fails) for a key or type the catalog does not have.</summary>
        public static Object Load(string key, Type type)
        {
            if (!(Catalog["assets"]?[key] is JObject entry))
            {
                // An unknown key fails here with a plain System.Exception whose message only
                // begins with the name "InvalidKeyException". Addressables instead reports a
                // failed load carrying an InvalidKeyException object, so code that catches that
                // type does not catch this one.
                throw new Exception($"InvalidKeyException: no location found for key '{key}' ({type.Name}) in {s_Path}");
            }
            if (!s_Built.TryGetValue(key, out var asset)) s_Built[key] = asset = Build(key, entry);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) asset = go.GetComponent(type);
            if (!type.IsInstanceOfType(asset))
            {
                throw new Exception($"InvalidKeyException: key '{key}' holds a {asset?.GetType().Name ?? "nothing"}, not a {type.Name}");
            }
            return asset;
        }

        /// <summary>Host: fills the null serialized references under a scene object as a prefab's are filled.</summary>
        public static void FillReferences(GameObject root)
        {
            foreach (var c in root.GetComponentsInChildren<Component>(true))
            {
                if (!(c is Transform)) Fill(c, new List<Type> { c.GetType() }, 0);
            }
        }

        internal static Type FindType(string name)
        {
            if (!s_Types.TryGetValue(name, out var type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                if (type != null) s_Types[name] = type;
            }
            return type;
        }

        private static Object Build(string key, JObject entry)
        {
            var typeName = (string)entry["type"];
            var type = FindType(typeName) ?? throw new Exception($"catalog: type '{typeName}' of key '{key}' not found");
            var name = (string)entry["name"] ?? key.Substring(key.LastIndexOf('/') + 1);
            // When an entry has no "size", every texture, sprite and atlas is 32 by 32 pixels and
            // blank. Addressables gives the built asset with its real pixels and size.
            var size = entry["size"]?.ToObject<int[]>() ?? new[] { 32, 32 };
            if (type == typeof(SpriteAtlas)) return new SpriteAtlas(name, entry["sprites"]?.ToObject<string[]>() ?? new string[0], size[0], size[1]);
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(size[0], size[1]) { name = name }, new Rect(0, 0, size[0], size[1]), new Vector2(0.5f, 0.5f));
            if (typeof(Texture).IsAssignableFrom(type)) return new Texture2D(size[0], size[1]) { name = name };
            // A material here is a new one with only the named shader, or Standard when the entry
            // names none. Addressables gives the built material with all its properties.
            if (type == typeof(Material)) return new Material(Shader.Find((string)entry["shader"] ?? "Standard")) { name = name };
            if (type == typeof(TextAsset)) return new TextAsset((string)entry["text"]) { name = name };
            if (!typeof(Component).IsAssignableFrom(type)) throw new Exception($"catalog: key '{key}' has a type that is neither art nor a component: {typeName}");
            return BuildPrefab(entry, type);
        }

        /// <summary>
        /// The root carries the entry's type; "world": true makes a scene-space tree (Transform), otherwise a UI tree
        /// (RectTransform, layer 5). Catalog children are built first, then the entries' "fields", then the filling.
        /// </summary>
        private static GameObject BuildPrefab(JObject entry, Type type)
        {
            bool world = (bool?)entry["world"] ?? false;
            GameObject root;
            if (world)
            {
                root = new GameObject();
                root.m_IsAsset = true;
            }
            else
            {
                root = GameObject.CreateAsset("");
                ((RectTransform)root.transform).sizeDelta = Vector2.zero;
                root.layer = 5;
            }
            root.name = (string)entry["name"] ?? type.Name;
            Add(root, type);
            var withFields = new List<(GameObject, JObject)>();
            BuildNode(root, entry, withFields);
            foreach (var (go, fields) in withFields)
            {
                foreach (var pair in fields)
                {
                    if (!go.GetComponents<Component>().Any(c => SetMember(c, pair.Key, pair.Value, go)))
                    {
                        Debug.LogWarning($"catalog: {root.name}: no member '{pair.Key}' on '{go.name}'");
                    }
                }
            }
            foreach (var c in root.GetComponentsInChildren<Component>(true))
            {
                if (!(c is Transform)) Fill(c, new List<Type> { c.GetType() }, 0);
            }
            return root;
        }

        private static void BuildNode(GameObject go, JObject node, List<(GameObject, JObject)> withFields)
        {
            if (node["tag"] != null) go.tag = (string)node["tag"];
            if (node["layer"] != null) go.layer = (int)node["layer"];
            if (node["position"] is JArray p) go.transform.localPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
            if (node["scale"] is JArray s) go.transform.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
            if (node["size"] is JArray z && go.transform is RectTransform r) r.sizeDelta = new Vector2((float)z[0], (float)z[1]);
            foreach (var name in node["components"]?.ToObject<string[]>() ?? new string[0])
            {
                var type = FindType(name) ?? throw new Exception($"catalog: component type '{name}' not found");
                if (go.GetComponent(type) == null) Add(go, type);
            }
            foreach (JObject child in node["children"] ?? new JArray())
            {
                BuildNode(NewChild(go, (string)child["name"], false), child, withFields);
            }
            if (node["fields"] is JObject fields) withFields.Add((go, fields));
            if ((bool?)node["active"] == false) go.SetActive(false);
        }

        private static GameObject NewChild(GameObject parent, string name, bool inactive)
        {
            var go = parent.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // A blank UI element has no extent, so it hides nothing behind it from the pointer.
            if (go.transform is RectTransform rt) rt.sizeDelta = Vector2.zero;
            go.layer = parent.layer;
            go.transform.SetParent(parent.transform, false);
            if (inactive) go.SetActive(false);
            return go;
        }

        /// <summary>Adds the component with what the catalog's "types" section gives every component of that type (companions, field values).</summary>
        private static Component Add(GameObject go, Type type)
        {
            var component = go.AddComponent(type);
            foreach (var pair in (JObject)Catalog["types"] ?? new JObject())
            {
                var t = FindType(pair.Key);
                if (t == null || !t.IsAssignableFrom(type)) continue;
                foreach (var name in pair.Value["components"]?.ToObject<string[]>() ?? new string[0])
                {
                    var companion = FindType(name);
                    if (companion != null && go.GetComponent(companion) == null) Add(go, companion);
                }
                foreach (var field in (JObject)pair.Value["fields"] ?? new JObject()) SetMember(component, field.Key, field.Value, go);
            }
            return component;
        }

        private static bool SetMember(Component c, string name, JToken value, GameObject at)
        {
            FieldInfo f = null;
            for (var t = c.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(name, Fields);
            if (f != null)
            {
                if (value.Type == JTokenType.Null) s_KeepNull.Add((c, name));
                f.SetValue(c, Convert(value, f.FieldType, at));
                return true;
            }
            var p = c.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (p == null || !p.CanWrite) return false;
            p.SetValue(c, Convert(value, p.PropertyType, at));
            return true;
        }

        private static bool IsReference(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>A reference is given as a path from the node ("" or "." is the node itself, ".." its parent), an asset (material, texture...) by its key; other values as JSON.</summary>
        private static object Convert(JToken value, Type type, GameObject at)
        {
            if (value.Type == JTokenType.Null) return null;
            var element = type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : null;
            if (element != null && IsReference(element))
            {
                var items = value.Select(v => Resolve(at, (string)v, element)).ToArray();
                var array = Array.CreateInstance(element, items.Length);
                Array.Copy(items, array, items.Length);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            if (IsReference(type)) return Resolve(at, (string)value, type);
            return typeof(Object).IsAssignableFrom(type) && value.Type == JTokenType.String ? Load((string)value, type) : value.ToObject(type);
        }

        private static object Resolve(GameObject at, string path, Type type)
        {
            var target = path == "" || path == "." ? at : path == ".." ? at.transform.parent.gameObject : at.transform.Find(path)?.gameObject;
            if (target == null) throw new Exception($"catalog: no '{path}' under '{at.name}'");
            if (type == typeof(GameObject)) return target;
            return target.GetComponent(type) ?? (type.IsAbstract ? null : Add(target, type));
        }

        /// <summary>
        /// Fills each null serialized reference of the component: a component of that type on the same GameObject (other than
        /// itself), else the child named after the field (made when missing, inactive for a "...Template"), carrying that
        /// component and filled the same way. Abstract, interface and engine base types stay null, a type already filled up the
        /// chain is not filled again, and a null array or List becomes an empty one.
        /// </summary>
        private static void Fill(Component owner, List<Type> chain, int depth)
        {
            for (var t = owner.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Fields))
                {
                    if (!Cloner.IsSerialized(f) || s_KeepNull.Contains((owner, f.Name))) continue;
                    var ft = f.FieldType;
                    var value = f.GetValue(owner);
                    if (ft.IsArray || IsList(ft))
                    {
                        if (value == null) f.SetValue(owner, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                        continue;
                    }
                    if (!IsReference(ft) || value is Object o && o) continue;
                    bool plain = ft == typeof(GameObject) || typeof(Transform).IsAssignableFrom(ft);
                    if (!plain)
                    {
                        var sibling = owner.GetComponents<Component>().FirstOrDefault(c => c != owner && ft.IsInstanceOfType(c));
                        if (sibling != null)
                        {
                            f.SetValue(owner, sibling);
                            continue;
                        }
                    }
                    if (ft.IsAbstract || ft.IsInterface || s_BaseTypes.Contains(ft) || depth >= MaxDepth || !plain && chain.Contains(ft)) continue;
                    // Unity keeps a null serialized reference null when a prefab loads. This stub
                    // instead finds or makes a child named after the field, inactive when the name
                    // ends in "Template". For example, a null field m_Icon of a component type
                    // gets a child "m_Icon" carrying a new component of that type.
                    var child = owner.transform.Find(f.Name)?.gameObject ?? NewChild(owner.gameObject, f.Name, f.Name.EndsWith("Template"));
                    if (ft == typeof(GameObject)) f.SetValue(owner, child);
                    else if (ft == typeof(RectTransform)) f.SetValue(owner, child.AddComponent<RectTransform>());
                    else if (ft == typeof(Transform)) f.SetValue(owner, child.transform);
                    else f.SetValue(owner, child.GetComponent(ft) ?? Add(child, ft));
                    chain.Add(ft);
                    foreach (var c in child.GetComponents<Component>())
                    {
                        if (!(c is Transform)) Fill(c, chain, depth + 1);
                    }
                    chain.RemoveAt(chain.Count - 1);
                }
            }
        }
    }
}
