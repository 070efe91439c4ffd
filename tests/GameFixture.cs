/*
 * Sets up the shared game for every test class in the Game collection. The fixture starts the
 * plug-in once on a persistent manager object, finishes content loading and keeps a copy of the
 * start-up log. Play holds the helpers the tests share. It records every damage report and death
 * through global events and clears them with each new run. It also wraps spawning, item lookup and
 * the search for live clones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using QualaRen;
using QualaRen.Items;
using RoR2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace QualaRen.Tests
{
    /// <summary>
    /// Items are singletons that hook static events, so the plug-in starts once, as the host
    /// starts it, and every test plays its own run.
    /// </summary>
    public sealed class GameFixture
    {
        /// <summary>
        /// A new folder per fixture, so config the plug-in writes never meets files left from an
        /// earlier run.
        /// </summary>
        public readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "qualaren-" + Guid.NewGuid());
        public readonly List<string> StartLog;
        public readonly Main Main;

        public GameFixture()
        {
            // Set before Main is added, so the plug-in's config goes under ConfigFolder.
            Paths.ConfigPath = ConfigFolder;
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            Main = manager.AddComponent<Main>();
            GameHost.FinishContentLoad();
            // ToList takes a copy, so lines logged later do not show up in StartLog.
            StartLog = EngineHost.Log.ToList();
        }
    }

    /// <summary>
    /// Test classes marked with this collection share one GameFixture, and xunit runs them one
    /// after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    static class Play
    {
        public static readonly List<DamageReport> Hits = new List<DamageReport>();
        public static readonly List<DamageReport> Deaths = new List<DamageReport>();

        /// <summary>
        /// Subscribed once for the process; the lists are shared by all tests, which is why NewRun
        /// clears them.
        /// </summary>
        static Play()
        {
            GlobalEventManager.onServerDamageDealt += Hits.Add;
            GlobalEventManager.onCharacterDeathGlobal += Deaths.Add;
        }

        public static void NewRun()
        {
            GameHost.StartRun(7);
            Hits.Clear();
            Deaths.Clear();
        }

        /// <summary>
        /// Reports with zero damage are left out.
        /// </summary>
        public static DamageReport[] HitsOn(CharacterBody victim) => Hits.Where(hit => ReferenceEquals(hit.victimBody, victim) && hit.damageDealt > 0).ToArray();

        public static ItemDef Def<T>() where T : ItemBase<T> => ItemBase<T>.instance.ItemDef;

        public static CharacterBody Player(ItemDef item = null, int count = 1, float x = 0)
        {
            var body = GameHost.SpawnBody(TeamIndex.Player, new Vector3(x, 0, 0));
            if (item)
            {
                GameHost.GiveItem(body, item, count);
            }
            return body;
        }

        public static CharacterBody Monster(float x, float z = 0, bool boss = false) => GameHost.SpawnBody(TeamIndex.Monster, new Vector3(x, 0, z), boss);

        public static GameObject Spawn(string key, float x = 0) => Object.Instantiate(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion(), new Vector3(x, 0, 0), Quaternion.identity);

        public static GameObject Chest(float x = 0) => Spawn("RoR2/Base/Chest1/Chest1.prefab", x);

        /// <summary>
        /// Only clones match, by their name plus (Clone), so prefabs and renamed objects are not
        /// counted.
        /// </summary>
        public static T[] Live<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Where(c => c.gameObject.name == name + "(Clone)").ToArray();
    }
}
