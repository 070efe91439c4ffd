// Stand-in for R2API (working replacement of the APIs the plug-in calls): prefab cloning,
// language, items, content additions, damage types and stat hooks, done against the game stand-in.
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace R2API
{
    public static class PrefabAPI
    {
        static readonly HashSet<GameObject> networkPrefabs = new HashSet<GameObject>();

        /// <summary>
        /// A prefab copy of the object with the new name; it is not live.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = (GameObject)Object.Copy(g, false, nameToSet, null, null);
            if (registerNetwork)
            {
                RegisterNetworkPrefab(clone);
            }
            return clone;
        }

        /// <summary>
        /// Registering here only records the prefab in a set; R2API also registers it with the
        /// game's networking.
        /// </summary>
        public static void RegisterNetworkPrefab(GameObject prefab) => networkPrefabs.Add(prefab);
    }

    public static class ContentAddition
    {
        public static void AddEffect(GameObject effect) => GameContent.effects.Add(effect);

        public static void AddBuffDef(BuffDef buffDef) => GameContent.buffs.Add(buffDef);

        public static void AddProjectile(GameObject projectile) => GameContent.projectiles.Add(projectile);

        public static void AddBody(GameObject body) => GameContent.bodies.Add(body);

        public static void AddMaster(GameObject master) => GameContent.masters.Add(master);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class ItemAPI
    {
        public static bool Add(CustomItem item)
        {
            // In this stub the item is always accepted and its display rules are dropped, and
            // nothing checks the ItemDef; R2API's ItemAPI.Add validates the item and can return
            // false.
            GameContent.items.Add(item.ItemDef);
            return true;
        }
    }

    public class CustomItem
    {
        public ItemDef ItemDef;
        public ItemDisplayRuleDict ItemDisplayRules;

        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public class ItemDisplayRuleDict
    {
    }

    public static class DamageAPI
    {
        static int reserved;

        public enum ModdedDamageType
        {
        }

        /// <summary>
        /// A new distinct value each call.
        /// </summary>
        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)(++reserved);
    }

    /// <summary>
    /// The coefficients that handlers add are applied inside the game's stat recalculation.
    /// </summary>
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        static RecalculateStatsAPI()
        {
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                var args = new StatHookEventArgs();
                GetStatCoefficients?.Invoke(self, args);
                self.moveSpeed *= 1 + args.moveSpeedMultAdd;
            };
        }

        public class StatHookEventArgs
        {
            /// <summary>
            /// The arguments here carry only moveSpeedMultAdd, unlike R2API's StatHookEventArgs,
            /// which has many stat coefficients.
            /// </summary>
            public float moveSpeedMultAdd;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        EveryoneNeedSameModVersion
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class NetworkCompatibility : System.Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibilityLevel, VersionStrictness versionStrictness)
        {
            CompatibilityLevel = compatibilityLevel;
            VersionStrictness = versionStrictness;
        }

        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
    }
}
