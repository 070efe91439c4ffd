/*
 * Checks the interaction items through the game host: which objects count as real interactables,
 * the clean-up of used barrels, and Bottle Opener, Preparations, Box of Light, Box of Chaos and
 * Sapling. Tests interact with prefabs loaded by their Addressables keys, or with bare objects
 * given one component. They then step engine time, count live clones by name, check where clones
 * were placed and read the damage reports and deaths that Play collected.
 */
using System.Linq;
using QualaRen.Items.Green;
using QualaRen.Items.Red;
using QualaRen.Items.White;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace QualaRen.Tests
{
    [Collection("Game")]
    public class InteractionItemTests
    {
        public InteractionItemTests(GameFixture game)
        {
        }

        /// <summary>
        /// Checks that a placed object lies in a ring of distances around a point; the 0.001 margin
        /// absorbs float rounding for an object placed exactly at the minimum or maximum distance.
        /// </summary>
        static void AssertWithin(Vector3 center, float min, float max, Component placed)
        {
            float distance = Vector3.Distance(center, placed.transform.position);
            Assert.InRange(distance, min - 0.001f, max + 0.001f);
        }

        [Fact]
        public void OnlyRealInteractablesCountAndAProcFilterHasTheLastWord()
        {
            // Local helper: a bare object with just the one component, so each check sees that
            // component alone.
            GameObject With<T>() where T : Component
            {
                var target = new GameObject("Target");
                target.AddComponent<T>();
                return target;
            }
            // Expected rules: null, pickups, vehicle seats and UI prompts do not count, and a
            // purchase does.
            Assert.False(Items.Utils.IsActualInteractable(null));
            Assert.True(Items.Utils.IsActualInteractable(With<PurchaseInteraction>()));
            Assert.False(Items.Utils.IsActualInteractable(With<GenericPickupController>()));
            Assert.False(Items.Utils.IsActualInteractable(With<VehicleSeat>()));
            Assert.False(Items.Utils.IsActualInteractable(With<NetworkUIPromptController>()));
            // An InteractionProcFilter overrides the component check: a pickup with one counts
            // while its flag allows procs, and stops counting once the flag is false.
            var filtered = With<GenericPickupController>();
            filtered.AddComponent<InteractionProcFilter>();
            Assert.True(Items.Utils.IsActualInteractable(filtered));
            filtered.GetComponent<InteractionProcFilter>().shouldAllowOnInteractionBeginProc = false;
            Assert.False(Items.Utils.IsActualInteractable(filtered));
        }

        [Fact]
        public void UsedBarrelsVanishTwoSecondsLaterAndUsedChestsStay()
        {
            Play.NewRun();
            var player = Play.Player();
            var barrel = Play.Spawn("RoR2/Base/Barrel1/Barrel1.prefab", 3);
            var chest = Play.Chest(6);
            GameHost.Interact(player, barrel);
            GameHost.Interact(player, chest);
            // The used barrel still exists at 1 s and is gone by 2.02 s, since Unity's bool test
            // on a destroyed object gives false. The used chest stays.
            EngineHost.Step(1);
            Assert.True(barrel);
            EngineHost.Step(1.02f);
            Assert.False(barrel);
            Assert.True(chest);
        }

        [Fact]
        public void BottleOpenerSummonsABarrelPerTwentySecondsOfCooldownPerStack()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<BottleOpener>());
            // A bare EquipmentDef whose only setting is a 45 s cooldown.
            var equipment = ScriptableObject.CreateInstance<EquipmentDef>();
            equipment.cooldown = 45;
            GameHost.UseEquipment(player, equipment);
            // The first barrel appears by 0.14 s and all three by 0.44 s, each 7 to 27 units from
            // the player.
            EngineHost.Step(0.14f);
            Assert.Single(Play.Live<BarrelInteraction>("Barrel1"));
            EngineHost.Step(0.3f);
            var barrels = Play.Live<BarrelInteraction>("Barrel1");
            Assert.Equal(3, barrels.Length);
            Assert.All(barrels, barrel => AssertWithin(player.transform.position, 7, 27, barrel));
            // Each barrel has an impact effect whose origin is that barrel's position, in the same
            // order.
            Assert.Equal(barrels.Select(barrel => barrel.transform.position), Play.Live<EffectComponent>("Bottle Opener Impact").Select(effect => effect.effectData.origin));

            GameHost.GiveItem(player, Play.Def<BottleOpener>(), 1);
            GameHost.UseEquipment(player, equipment);
            EngineHost.Step(1);
            // The expected counts, 3 for one stack and then 5 more with two stacks, match 45/20 =
            // 2.25 and 90/20 = 4.5 rounded up.
            Assert.Equal(8, Play.Live<BarrelInteraction>("Barrel1").Length);
        }

        [Fact]
        public void PreparationsBringsFreeChestsWithBossesAndBarrelsWithChests()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<Preparations>(), 2);
            // A bare purchase given a blood shrine's tokens; the test expects it to bring no
            // barrel, while a chest does.
            var shrine = new GameObject("Shrine").AddComponent<PurchaseInteraction>();
            shrine.displayNameToken = shrine.contextToken = "SHRINE_BLOOD_NAME";
            GameHost.Interact(player, shrine.gameObject);
            EngineHost.Step(0.14f);
            Assert.Empty(Play.Live<BarrelInteraction>("Barrel1"));
            GameHost.Interact(player, Play.Chest(5));
            EngineHost.Step(0.14f);
            var barrel = Assert.Single(Play.Live<BarrelInteraction>("Barrel1"));
            // The chest's barrel lands 7 to 25 units from the player.
            AssertWithin(player.transform.position, 7, 25, barrel);

            var boss = Play.Monster(50, boss: true);
            // Within 0.52 s of the boss spawning, two free chests appear with two stacks. Each
            // costs nothing, is named Free chest, lies 7 to 29 units from the boss and has its own
            // impact effect.
            EngineHost.Step(0.52f);
            var chests = Play.Live<PurchaseInteraction>("Preparations Free Chest");
            Assert.Equal(2, chests.Length);
            foreach (var chest in chests)
            {
                Assert.Equal(0, chest.cost);
                Assert.Equal("Free chest", Language.GetString(chest.displayNameToken));
                AssertWithin(boss.transform.position, 7, 29, chest);
            }
            Assert.Equal(2, Play.Live<EffectComponent>("Preparations Chest Impact").Length);

            // A fresh run with a player who lacks the item: a chest then brings no barrel.
            Play.NewRun();
            GameHost.Interact(Play.Player(), Play.Chest(5));
            EngineHost.Step(0.14f);
            Assert.Empty(Play.Live<BarrelInteraction>("Barrel1"));
        }

        [Fact]
        public void BoxOfLightFlashesEveryMonsterWhenAnInteractableIsUsed()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<BoxOfLight>());
            // Monsters at x = 10 and at (-20, 0, 5), so the flash must reach both.
            var monsters = new[] { Play.Monster(10), Play.Monster(-20, 5) };
            EngineHost.Step(0.02f);
            var pickup = new GameObject("Pickup");
            pickup.AddComponent<GenericPickupController>();
            // A pickup is not a real interactable, so it brings no hits and no money.
            GameHost.Interact(player, pickup);
            EngineHost.Step(0.3f);
            Assert.Empty(Play.Hits);
            Assert.Equal(0u, player.master.money);

            GameHost.Interact(player, Play.Chest(3));
            // The flash lands between 0.18 s and 0.22 s after the chest is used. It deals three
            // times the player's damage to each monster, with a one-second stun, and is credited
            // to the player.
            EngineHost.Step(0.18f);
            Assert.Empty(Play.Hits);
            EngineHost.Step(0.04f);
            foreach (var monster in monsters)
            {
                var hit = Assert.Single(Play.HitsOn(monster));
                Assert.Equal(3 * player.damage, hit.damageDealt);
                Assert.Equal(DamageType.Stun1s, hit.damageInfo.damageType);
                Assert.Same(player, hit.attackerBody);
            }
            // The tracers end at each monster's core, in the order the monsters were spawned.
            Assert.Equal(monsters.Select(monster => monster.corePosition), Play.Live<EffectComponent>("Cybernetic Eye Tracer").Select(tracer => tracer.effectData.origin));
            // The expected money is twice the run's difficulty-scaled cost for a base of 1.
            Assert.Equal((uint)(2 * Run.instance.GetDifficultyScaledCost(1)), player.master.money);
        }

        [Fact]
        public void BoxOfChaosFakesAKillOnUseAndFiresAVolleyOnRealKills()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<BoxOfChaos>(), 8);
            var monster = Play.Monster(10);
            var other = Play.Monster(-10, 10);
            // Using the chest reports a death with the player as attacker and no victim, yet it
            // spawns no DeathProjectile and no projectile at all.
            GameHost.Interact(player, Play.Chest(3));
            var fake = Assert.Single(Play.Deaths);
            Assert.Same(player, fake.attackerBody);
            Assert.Null(fake.victimBody);
            Assert.Empty(Play.Live<HealthComponent>("DeathProjectile"));
            Assert.Empty(Object.FindObjectsOfType<ProjectileController>());

            // Positions are taken before the kill. Each volley projectile must face one of them,
            // and a Dot above 0.999 means within about 2.6 degrees.
            var targets = new[] { monster.corePosition, other.corePosition };
            GameHost.Damage(monster, player, 1000);
            // The real kill spawns one projectile at once; after 1.1 s, the live projectiles are
            // taken as the volley.
            Assert.Single(Object.FindObjectsOfType<ProjectileController>());
            EngineHost.Step(1.1f);
            var volley = Object.FindObjectsOfType<ProjectileController>();
            // The volley's prefab is found from the first projectile's clone name, and its count
            // in the whitelist map is how many projectiles the volley must hold.
            var prefab = BoxOfChaos.projectileWhitelistToCountMap.Keys.Single(key => key.name + "(Clone)" == volley[0].gameObject.name);
            int count = BoxOfChaos.projectileWhitelistToCountMap[prefab];
            Assert.Equal(count, volley.Length);
            foreach (var projectile in volley)
            {
                Assert.Equal(prefab.name + "(Clone)", projectile.gameObject.name);
                Assert.Same(player.gameObject, projectile.owner);
                // Twelve times the player's damage is shared out over the count; with a count of
                // 4, each projectile deals three times the player's damage.
                Assert.Equal(player.damage * 12f / count, projectile.GetComponent<ProjectileDamage>().damage, 3);
                Assert.Contains(targets, target => Vector3.Dot((target - projectile.transform.position).normalized, projectile.transform.forward) > 0.999f);
            }
        }

        [Fact]
        public void SaplingSpawnsHarmlessConstructsThatFireThqwibsWhenKilled()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<Sapling>());
            var chest = Play.Chest(2);
            GameHost.Interact(player, chest);
            // After 0.8 s, three constructs stand 5 to 32 units from the chest, on the monster
            // team, with their hurt boxes enabled.
            EngineHost.Step(0.8f);
            var constructs = CharacterBody.readOnlyInstancesList.Where(body => body.gameObject.name == "Sapling Useless Construct Body(Clone)").ToArray();
            Assert.Equal(3, constructs.Length);
            foreach (var construct in constructs)
            {
                Assert.Equal(TeamIndex.Monster, construct.teamComponent.teamIndex);
                AssertWithin(chest.transform.position, 5, 32, construct);
                Assert.True(construct.mainHurtBox.enabled);
            }
            // An ordinary minor construct, 50 units away, turns its hurt box off within 0.1 s,
            // while the sapling's constructs keep theirs on.
            var ordinary = GameHost.SpawnBody(TeamIndex.Monster, new Vector3(-50, 0, 0), body: Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/MinorConstructBody.prefab").WaitForCompletion());
            EngineHost.Step(0.1f);
            Assert.False(ordinary.mainHurtBox.enabled);
            Assert.All(constructs, construct => Assert.True(construct.mainHurtBox.enabled));

            // Killing the ordinary construct fires no thqwibs.
            GameHost.Damage(ordinary, player, 1000);
            EngineHost.Step(2.6f);
            Assert.Empty(Play.Live<ProjectileDamage>("Sapling Thqwib"));
            // Killing one sapling construct fires thqwibs over time: 11 to 13 after 1.2 s, a range
            // that allows for timing, and 24 after 2.5 s. Each deals twice the player's damage and
            // is owned by the player.
            GameHost.Damage(constructs[0], player, 1000);
            EngineHost.Step(1.2f);
            Assert.InRange(Play.Live<ProjectileDamage>("Sapling Thqwib").Length, 11, 13);
            EngineHost.Step(1.3f);
            var thqwibs = Play.Live<ProjectileDamage>("Sapling Thqwib");
            Assert.Equal(24, thqwibs.Length);
            Assert.All(thqwibs, thqwib => Assert.Equal(2 * player.damage, thqwib.damage));
            Assert.All(thqwibs, thqwib => Assert.Same(player.gameObject, thqwib.GetComponent<ProjectileController>().owner));
        }
    }
}
