// Stand-in for UnityEngine's AssetBundle, AssetBundleManifest, Hash128 and Caching (Unity engine, not available here).
// A bundle here is a JSON object: asset name -> { "type": "<class name>", "<field>": value, ... }. Fields are set
// by name as System.Text.Json reads them (public fields included, enums by name), except references to other
// assets of the bundle, given by asset name (null or unknown names, e.g. sprites, stay null).
// A manifest bundle holds { "AssetBundleManifest": { "type": "AssetBundleManifest", "bundles": { name: hash } } }.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public struct Hash128
    {
        ulong u0, u1;

        internal bool isValid => u0 != 0 || u1 != 0;

        public static Hash128 Parse(string hashString)
        {
            string s = hashString.PadRight(32, '0').Substring(0, 32);
            return new Hash128
            {
                u0 = ulong.Parse(s.Substring(0, 16), NumberStyles.HexNumber),
                u1 = ulong.Parse(s.Substring(16), NumberStyles.HexNumber)
            };
        }

        public override string ToString() => u0.ToString("x16") + u1.ToString("x16");
    }

    public class AssetBundleManifest : Object
    {
        Dictionary<string, string> bundles = null;

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return bundles != null && bundles.TryGetValue(assetBundleName, out string hash) ? Hash128.Parse(hash) : new Hash128();
        }
    }

    // Cached bundle versions: in memory and under persistentDataPath/bundles/<bundle name>/<hash>.
    public static class Caching
    {
        static readonly Dictionary<string, byte[]> memory = new Dictionary<string, byte[]>();

        static string Root => Path.Combine(Application.persistentDataPath, "bundles");

        internal static byte[] Load(string name, Hash128 hash)
        {
            string path = Path.Combine(Root, name, hash.ToString());
            if (!hash.isValid || (!memory.ContainsKey(path) && !File.Exists(path)))
            {
                return null;
            }
            return memory.TryGetValue(path, out byte[] data) ? data : (memory[path] = File.ReadAllBytes(path));
        }

        internal static void Store(string name, Hash128 hash, byte[] data)
        {
            if (hash.isValid)
            {
                string path = Path.Combine(Root, name, hash.ToString());
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
                memory[path] = data;
            }
        }

        /// <summary>
        /// Always returns true; Unity returns false when a cached bundle is in use.
        /// </summary>
        public static bool ClearCache()
        {
            memory.Clear();
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            return true;
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            string dir = Path.Combine(Root, assetBundleName);
            foreach (string path in Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
            {
                if (Path.GetFileName(path) != hash.ToString())
                {
                    File.Delete(path);
                    memory.Remove(path);
                }
            }
            return true;
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            string dir = Path.Combine(Root, assetBundleName);
            outCachedVersions.Clear();
            foreach (string path in Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
            {
                outCachedVersions.Add(Hash128.Parse(Path.GetFileName(path)));
            }
        }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        JsonElement root;
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // The bundle's name is its file name; a manifest bundle has an empty name, as in Unity.
        // Like Unity, a second bundle with the name of a loaded one is refused.
        internal static AssetBundle Load(byte[] data, string name, string source)
        {
            JsonElement root = JsonDocument.Parse(data).RootElement.Clone();
            if (root.EnumerateObject().Any(p => p.Value.TryGetProperty("type", out JsonElement t) && t.GetString() == nameof(AssetBundleManifest)))
            {
                name = "";
            }
            if (loaded.Any(b => b.name == name))
            {
                Debug.LogError("The AssetBundle '" + source + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { root = root, name = name };
            loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return Load(File.ReadAllBytes(path), Path.GetFileName(path), path);
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loaded.ToArray();
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in loaded.ToArray())
            {
                bundle.Unload(unloadAllObjects);
            }
        }

        /// <summary>
        /// After Unload this bundle stays usable: later LoadAsset calls build fresh objects from
        /// its JSON, whereas Unity invalidates an unloaded bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in assets.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            assets.Clear();
            loaded.Remove(this);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)Get(name, typeof(T));
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return root.EnumerateObject().Select(p => Get(p.Name, typeof(T))).Where(a => a != null).Cast<T>().ToArray();
        }

        Object Get(string assetName, Type type)
        {
            if (assets.TryGetValue(assetName, out Object asset))
            {
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            // A new asset needs its JSON type to equal the requested class name exactly, so a
            // request for a base class finds nothing until the asset already exists; Unity returns
            // any asset assignable to the requested type.
            if (!root.TryGetProperty(assetName, out JsonElement el) || !el.TryGetProperty("type", out JsonElement t) || t.GetString() != type.Name)
            {
                return null;
            }
            asset = (Object)Activator.CreateInstance(type, true);
            asset.name = assetName;
            assets[assetName] = asset;
            foreach (JsonProperty p in el.EnumerateObject())
            {
                FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    f.SetValue(asset, Value(p.Value, f.FieldType));
                }
            }
            // As in Unity, a loaded ScriptableObject gets OnEnable after its fields are set.
            type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(asset, null);
            return asset;
        }

        // Asset references (also in lists and arrays) are resolved by name; other values are plain JSON data.
        object Value(JsonElement v, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return v.ValueKind == JsonValueKind.String ? Get(v.GetString(), type) : null;
            }
            Type item = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (item == null || !typeof(Object).IsAssignableFrom(item) || v.ValueKind != JsonValueKind.Array)
            {
                return v.Deserialize(type, options);
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
            foreach (JsonElement e in v.EnumerateArray())
            {
                list.Add(Value(e, item));
            }
            if (!type.IsArray)
            {
                return list;
            }
            Array array = Array.CreateInstance(item, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
    }
}
