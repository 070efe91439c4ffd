// Stand-in for the game (plain stand-in, not the game's code): its asset catalog, content
// catalogs, language table and definitions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: InternalsVisibleTo("R2API")]

namespace RoR2
{
    /// <summary>
    /// The game's assets, read from the plain-text catalog embedded in this assembly. Each entry
    /// is a type and a key; a prefab's lines give a child path, its components and field values.
    /// The same key gives the same shared object every time.
    /// </summary>
    internal static class AssetCatalog
    {
        static readonly Dictionary<string, Type> types = typeof(AssetCatalog).Assembly.GetTypes().Concat(typeof(Object).Assembly.GetTypes())
            .Where(type => typeof(Object).IsAssignableFrom(type)).ToDictionary(type => type.Name);
        static readonly Dictionary<string, (string type, List<string> lines)> entries = Read();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static Dictionary<string, (string, List<string>)> Read()
        {
            var read = new Dictionary<string, (string, List<string>)>();
            List<string> lines = null;
            using (var reader = new StreamReader(typeof(AssetCatalog).Assembly.GetManifestResourceStream("catalog.txt")))
            {
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    if (line.StartsWith("  "))
                    {
                        lines.Add(line.Substring(2));
                    }
                    else if (line.Length > 0 && !line.StartsWith("#"))
                    {
                        var parts = line.Split(' ');
                        read[parts[1]] = (parts[0], lines = new List<string>());
                    }
                }
            }
            return read;
        }

        /// <summary>
        /// Called by the engine's Addressables and by LegacyResourcesAPI.
        /// </summary>
        static Object Load(string key, Type type)
        {
            if (!loaded.TryGetValue(key, out var asset) && entries.TryGetValue(key, out var entry))
            {
                string name = Path.GetFileNameWithoutExtension(key);
                asset = loaded[key] = entry.type == "GameObject" ? BuildPrefab(name, entry.lines) : Build(types[entry.type], name, entry.lines);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        internal static T Load<T>(string key) where T : Object => (T)Load(key, typeof(T));

        internal static bool IsGameAsset(Object asset) => loaded.ContainsValue(asset);

        internal static IEnumerable<GameObject> Prefabs() => entries.Where(entry => entry.Value.type == "GameObject").Select(entry => Load<GameObject>(entry.Key));

        static Object Build(Type type, string name, List<string> lines)
        {
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            foreach (var line in lines)
            {
                int split = line.IndexOf('=');
                SetField(asset, line.Substring(0, split), line.Substring(split + 1), null);
            }
            return asset;
        }

        /// <summary>
        /// Builds a prefab: it is not live, so nothing on it runs.
        /// </summary>
        internal static GameObject BuildPrefab(string name, IEnumerable<string> lines)
        {
            var root = new GameObject(name, false);
            var values = new List<(Component, string)>();
            foreach (var line in lines)
            {
                var parts = line.Split('|');
                var go = root;
                foreach (var part in parts[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var child = go.transform.Find(part);
                    if (!child)
                    {
                        child = new GameObject(part, false).transform;
                        child.parent = go.transform;
                    }
                    go = child.gameObject;
                }
                Component component = null;
                foreach (var token in parts.Skip(1))
                {
                    if (!token.Contains("="))
                    {
                        component = (Component)Activator.CreateInstance(types[token], true);
                        component.gameObject = go;
                        go.components.Add(component);
                    }
                    else if (component)
                    {
                        values.Add((component, token));
                    }
                    else
                    {
                        go.layer = int.Parse(token.Substring(token.IndexOf('=') + 1));
                    }
                }
            }
            foreach (var (component, token) in values)
            {
                int split = token.IndexOf('=');
                SetField(component, token.Substring(0, split), token.Substring(split + 1), root);
            }
            return root;
        }

        static void SetField(object target, string name, string value, GameObject root)
        {
            var field = Field(target.GetType(), name);
            field.SetValue(target, Parse(field.FieldType, value, root));
        }

        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// A value: "@path" is the object at that path in the prefab, "$key" another catalog
        /// asset, "new" a new blank asset; arrays are separated by ';'.
        /// </summary>
        static object Parse(Type type, string value, GameObject root)
        {
            if (type.IsArray)
            {
                var items = value.Split(';');
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Parse(type.GetElementType(), items[i], root), i);
                }
                return array;
            }
            if (value.StartsWith("@"))
            {
                var found = value.Length == 1 ? root.transform : root.transform.Find(value.Substring(1));
                if (type.IsValueType)
                {
                    var pair = Activator.CreateInstance(type);
                    Field(type, "transform").SetValue(pair, found);
                    return pair;
                }
                return type == typeof(Transform) ? found : type == typeof(GameObject) ? found.gameObject : (object)found.gameObject.components.First(type.IsInstanceOfType);
            }
            if (value.StartsWith("$"))
            {
                return Load(value.Substring(1), type);
            }
            if (value == "new")
            {
                return Activator.CreateInstance(type, true);
            }
            return type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : Object
        {
            var asset = AssetCatalog.Load<T>(path);
            if (!asset)
            {
                EngineHost.LogError("LegacyResourcesAPI: no asset at " + path);
            }
            return asset;
        }
    }

    /// <summary>
    /// What mods add through R2API; it enters the game's catalogs when content loading finishes.
    /// </summary>
    internal static class GameContent
    {
        internal static readonly List<ItemDef> items = new List<ItemDef>();
        internal static readonly List<BuffDef> buffs = new List<BuffDef>();
        internal static readonly List<GameObject> bodies = new List<GameObject>();
        internal static readonly List<GameObject> masters = new List<GameObject>();
        internal static readonly List<GameObject> projectiles = new List<GameObject>();
        internal static readonly HashSet<GameObject> effects = new HashSet<GameObject>();

        /// <summary>
        /// The effect catalog: the game's own effect prefabs and those added by mods.
        /// </summary>
        internal static bool IsEffect(GameObject prefab) => effects.Contains(prefab) || AssetCatalog.IsGameAsset(prefab) && prefab.GetComponent<EffectComponent>();
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SystemInitializerAttribute : Attribute
    {
        public Type[] dependencies;

        public SystemInitializerAttribute(params Type[] dependencies) => this.dependencies = dependencies;
    }

    public static class ItemCatalog
    {
        public static ItemDef[] allItemDefs { get; internal set; } = new ItemDef[0];
    }

    public static class BuffCatalog
    {
        internal static BuffDef[] buffDefs = new BuffDef[0];

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;
    }

    public static class BodyCatalog
    {
        internal static GameObject[] bodyPrefabs = new GameObject[0];

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodyPrefabs, prefab => prefab.name == bodyName);
    }

    public static class EquipmentCatalog
    {
        internal static readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => equipmentIndex >= 0 && (int)equipmentIndex < equipmentDefs.Count ? equipmentDefs[(int)equipmentIndex] : null;
    }

    public enum ItemIndex
    {
        None = -1
    }

    public enum BuffIndex
    {
        None = -1
    }

    public enum BodyIndex
    {
        None = -1
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    /// <summary>
    /// The game's ItemTier also has Lunar, Boss and NoTier between Tier3 and the void tiers, so
    /// VoidTier1 is 3 in this stub but a higher number in the game, and a tier kept as a number
    /// does not carry over between them.
    /// </summary>
    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        VoidTier1,
        VoidTier2,
        VoidTier3,
        VoidBoss
    }

    /// <summary>
    /// AIBlacklist is the only tag in this stub, with the value 0; in the game ItemTag has many
    /// tags, 0 is Any, and AIBlacklist has a higher value.
    /// </summary>
    public enum ItemTag
    {
        AIBlacklist
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public GameObject pickupModelPrefab;
        public Sprite pickupIconSprite;
        public bool hidden;
        public bool canRemove = true;
        public ItemTag[] tags = new ItemTag[0];
        public ItemTier deprecatedTier;
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isCooldown, isHidden;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class EquipmentDef : ScriptableObject
    {
        public float cooldown = 60;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }
}
