// Stand-in for the Unity engine's assets and renderers (plain stand-in): nothing is drawn;
// materials, renderers and particle settings only record what is set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetTextureScale(string name, Vector2 value) => values[name + "_ST"] = value;

        internal override Object CloneObject() => new Material { name = name + "(Clone)", values = new Dictionary<string, object>(values) };
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class PhysicMaterial : Object
    {
    }

    public class Renderer : Component
    {
        internal Material[] sharedMaterials = { new Material() };

        public Material material
        {
            // Hands back the stored material itself, so a change reaches every renderer given that
            // material; Unity's getter instead gives this renderer its own copy of a shared
            // material on first use.
            get => sharedMaterials[0];
            set => sharedMaterials[0] = value;
        }

        /// <summary>
        /// Returns a copy of the array, as Unity does: editing it changes nothing until it is
        /// assigned back.
        /// </summary>
        public Material[] materials
        {
            // Only the array is copied here, and it holds the same material objects, while Unity's
            // getter also gives instantiated copies of the materials.
            get => (Material[])sharedMaterials.Clone();
            set => sharedMaterials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public float widthMultiplier = 1;
        public int numCapVertices;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Collider : Component
    {
        public PhysicMaterial material;
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class ParticleSystem : Component
    {
        MinMaxCurve lifetime = 5;
        MinMaxGradient startColorValue = new MinMaxGradient { color = new Color(0.5f, 0.5f, 0.5f, 1) };
        MinMaxGradient colorOverLifetimeValue;
        float rotationZ = 1;

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);

        /// <summary>
        /// The modules are handles onto their particle system: setting a property on a copy sets
        /// it on the system.
        /// </summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public MinMaxCurve startLifetime
            {
                get => system.lifetime;
                set => system.lifetime = value;
            }

            public MinMaxGradient startColor
            {
                get => system.startColorValue;
                set => system.startColorValue = value;
            }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) => this.system = system;

            public MinMaxGradient color
            {
                get => system.colorOverLifetimeValue;
                set => system.colorOverLifetimeValue = value;
            }
        }

        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal RotationOverLifetimeModule(ParticleSystem system) => this.system = system;

            public float zMultiplier
            {
                get => system.rotationZ;
                set => system.rotationZ = value;
            }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }
    }

    /// <summary>
    /// The stand-in's bundle is a zip file; each entry is an asset named after it.
    /// </summary>
    public class AssetBundle : Object
    {
        string[] entries;
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                EngineHost.LogError("Unable to open archive file: " + path);
                return null;
            }
            using (var zip = ZipFile.OpenRead(path))
            {
                return new AssetBundle { name = Path.GetFileName(path), entries = zip.Entries.Select(entry => entry.FullName).ToArray() };
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!entries.Contains(name))
            {
                return null;
            }
            if (!loaded.TryGetValue(name, out var asset))
            {
                // The entry's contents are never read: the asset is an empty new T, and later
                // loads of the name return this cached object, whereas Unity builds the asset from
                // the bundle's data.
                asset = loaded[name] = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(name);
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static Func<string, Type, Object> catalog;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) => new AsyncOperationHandle<T>(key);

        /// <summary>
        /// Reads the game's asset catalog; an unknown key gives null and logs an error.
        /// </summary>
        internal static Object Load(string key, Type type)
        {
            catalog = catalog ?? (Func<string, Type, Object>)Type.GetType("RoR2.AssetCatalog, RoR2", true)
                .GetMethod("Load", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(string), typeof(Type) }, null)
                .CreateDelegate(typeof(Func<string, Type, Object>));
            var asset = catalog(key, type);
            if (!asset)
            {
                EngineHost.LogError($"InvalidKeyException: no {type.Name} at key '{key}'");
            }
            return asset;
        }
    }

    public struct AsyncOperationHandle<T>
    {
        readonly string key;

        internal AsyncOperationHandle(string key) => this.key = key;

        public T WaitForCompletion() => Addressables.Load(key, typeof(T)) is T asset ? asset : default;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// This machine is the server.
        /// </summary>
        public static bool active => true;

        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }
}
