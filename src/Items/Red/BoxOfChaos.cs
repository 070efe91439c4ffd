/*
 * Defines a legendary item that gives its holder on-kill effects when they use an interactable,
 * plus a chance on each kill to launch a random projectile volley. Hooks loads a fixed set of
 * projectile prefabs and wraps several of them in homing clones. It then fills a static table that
 * maps each prefab to the number of shots in one volley. On an interaction, the handler builds a
 * throwaway object with a health component and raises a character death on the server, with the
 * interactor as attacker, so the game's on-kill handling runs. On a real kill, the death handler
 * rolls against the holder's stack count, picks a table entry and starts a coroutine on the
 * attacker that fires the shots one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using BepInEx.Configuration;

using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using RoR2.Orbs;
using RoR2.Projectile;
using QualaRen.Items.Green;
using static UnityEngine.ParticleSystem;
using static R2API.RecalculateStatsAPI;
using QualaRen.Equipment;
using System.Runtime.CompilerServices;

namespace QualaRen.Items.Red
{
    public class BoxOfChaos: ItemBase<BoxOfChaos>
    {
        /// <summary>
        /// Prefab-to-shot-count table, shared by every instance and filled once in Hooks. Because
        /// Dictionary.Add throws on a duplicate key, Hooks must not run twice in a process.
        /// </summary>
        public static Dictionary<GameObject, int> projectileWhitelistToCountMap = new Dictionary<GameObject, int>();

        /// <summary>
        /// Proc flag for this item. A death whose damage chain already carries it is skipped by the
        /// death handler, and the handler sets it after a successful roll.
        /// </summary>
        public static ProcType boxOfChaosProcType = (ProcType)215981295;

        public override string ItemName => "Box of Chaos";

        public override string ConfigName => "Box of Chaos";

        public override string ItemLangTokenName => "BOX_OF_CHAOS";

        public override string ItemPickupDesc => "Activating an interactable also activates all on kill effects. Chance on kill to summon a random projectile.";

        public override string ItemFullDescription => "Activating an interactable also activates all <style=cIsDamage>on kill effects</style>. <style=cIsDamage>30%</style> <style=cStack>(+10% per stack)</style> chance on kill to summon a <style=cIsDamage>random projectile</style> for <style=cIsDamage>1200%</style> base damage.";

        public override string ItemLore => "";

        public override ItemTier Tier => ItemTier.Tier3;

        public override GameObject ItemModel => null;

        public override Sprite ItemIcon => null;

        /// <summary>
        /// Loaded synchronously when the class is first touched. The interaction handler uses its
        /// health component to stand in for a killed victim.
        /// </summary>
        public static GameObject deathProjectilePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/DeathProjectile/DeathProjectile.prefab").WaitForCompletion();

        public override bool AIBlacklisted => true;

        /// <summary>
        /// The order matters: Hooks reads instance.ItemDef only at event time, but the item has to
        /// exist before any inventory can report a count for it.
        /// </summary>
        public override void Init(ConfigFile config)
        {
            CreateConfig(config);
            CreateLang();
            CreateItem();
            Hooks();
        }

        public override void CreateConfig(ConfigFile config)
        {
        }

        public override ItemDisplayRuleDict CreateItemDisplayRules()
        {
            return new ItemDisplayRuleDict();
        }

        public override void Hooks()
        {
            // Clones made by AddHoming get homing components. The prefabs loaded without it keep
            // the behaviour they already have.
            GameObject mageIceBomb = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mage/MageIceBombProjectile.prefab").WaitForCompletion());
            GameObject mageLightningBomb = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mage/MageLightningBombProjectile.prefab").WaitForCompletion());
            GameObject engiHarpoon = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiHarpoon.prefab").WaitForCompletion();
            GameObject loaderPylon = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Loader/LoaderPylon.prefab").WaitForCompletion();
            GameObject treebotRainDamage = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Treebot/TreebotMortarRain.prefab").WaitForCompletion();
            GameObject treebotRainUtility = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Treebot/TreebotMortar2.prefab").WaitForCompletion();
            GameObject voidSurvivorMega = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterBigProjectile.prefab").WaitForCompletion());
            GameObject voidSurvivorMegaCorrupted = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterBigProjectileCorrupted.prefab").WaitForCompletion());
            GameObject sawmerang = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Saw/Sawmerang.prefab").WaitForCompletion());
            GameObject generic = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/MissileProjectile.prefab").WaitForCompletion();
            GameObject bellBall = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Bell/BellBall.prefab").WaitForCompletion());
            GameObject clayGrenadier = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/ClayGrenadier/ClayGrenadierBarrelProjectile.prefab").WaitForCompletion());
            GameObject lemurianBruiser = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab").WaitForCompletion());
            GameObject lunarGolem = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarGolem/LunarGolemTwinShotProjectile.prefab").WaitForCompletion());
            GameObject lunarWispMidRes = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBomb.prefab").WaitForCompletion();
            GameObject lunarWispFullRes = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Vagrant/VagrantTrackingBomb.prefab").WaitForCompletion();
            GameObject elecWorm = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ElectricWorm/ElectricOrbProjectile.prefab").WaitForCompletion());
            GameObject impSeeker = AddHoming(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ImpBoss/ImpBossFireVoidspikes.prefab").WaitForCompletion());

            // Each value is the number of shots in one volley. The volley's total damage is split
            // evenly between them, so 12 missiles each deal one twelfth of what a single ice bomb
            // deals.
            projectileWhitelistToCountMap.Add(mageIceBomb, 1);
            projectileWhitelistToCountMap.Add(mageLightningBomb, 1);
            projectileWhitelistToCountMap.Add(engiHarpoon, 4);
            projectileWhitelistToCountMap.Add(loaderPylon, 1);
            projectileWhitelistToCountMap.Add(treebotRainDamage, 1);
            projectileWhitelistToCountMap.Add(treebotRainUtility, 3);
            projectileWhitelistToCountMap.Add(voidSurvivorMega, 1);
            projectileWhitelistToCountMap.Add(voidSurvivorMegaCorrupted, 1);
            projectileWhitelistToCountMap.Add(sawmerang, 1);
            projectileWhitelistToCountMap.Add(generic, 12);
            projectileWhitelistToCountMap.Add(bellBall, 3);
            projectileWhitelistToCountMap.Add(clayGrenadier, 4);
            projectileWhitelistToCountMap.Add(lemurianBruiser, 3);
            projectileWhitelistToCountMap.Add(lunarGolem, 10);
            projectileWhitelistToCountMap.Add(lunarWispMidRes, 1);
            projectileWhitelistToCountMap.Add(lunarWispFullRes, 1);
            projectileWhitelistToCountMap.Add(elecWorm, 1);
            projectileWhitelistToCountMap.Add(impSeeker, 6);

            // Deaths drive the projectile roll, and interactions drive the fake kill. The fake
            // kill itself also reaches the death handler.
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
            GlobalEventManager.OnInteractionsGlobal += GlobalEventManager_OnInteractionsGlobal;
        }

        /// <summary>
        /// Makes a network-registered copy of a projectile, named after the source, that locks onto
        /// a target and steers toward it. The source prefab is left unchanged.
        /// </summary>
        private GameObject AddHoming(GameObject gameObject)
        {
            var homingGameObject = PrefabAPI.InstantiateClone(gameObject, $"Homing {gameObject.name}");
            homingGameObject.AddComponent<ProjectileTargetComponent>();
            var steer = homingGameObject.AddComponent<ProjectileSteerTowardTarget>();
            // A high turn rate, so the projectile swings onto its target almost at once.
            steer.rotationSpeed = 1080f;
            var finder = homingGameObject.AddComponent<ProjectileDirectionalTargetFinder>();
            // The search reaches 1000 units and does not test line of sight. Once a target is
            // found, the search stops and the target is never dropped.
            finder.lookRange = 1000f;
            finder.lookCone = 180f;
            finder.targetSearchInterval = 0.1f;
            finder.onlySearchIfNoTarget = true;
            finder.allowTargetLoss = false;
            finder.testLoS = false;
            finder.ignoreAir = false;
            finder.flierAltitudeTolerance = float.PositiveInfinity;

            // The clone must be registered as a network prefab so that clients can spawn it when
            // the server fires it.
            PrefabAPI.RegisterNetworkPrefab(homingGameObject);
            return homingGameObject;
        }

        /// <summary>
        /// Turns any qualifying interaction by a holder into a kill event credited to the holder.
        /// Every missing piece along the way ends the handler quietly.
        /// </summary>
        private void GlobalEventManager_OnInteractionsGlobal(Interactor interactor, IInteractable interactable, GameObject interactableObject)
        {
            // checks
            if (!interactableObject)
            {
                return;
            }
            // The Utils.IsActualInteractable helper decides which objects count as interactables.
            if (!Utils.IsActualInteractable(interactableObject))
            {
                return;
            }
            if (!interactor)
            {
                return;
            } 
            var body = interactor.GetComponent<CharacterBody>();
            if (!body)
            {
                return;
            }
            var inventory = body.inventory;
            if (!inventory)
            {
                return;
            }
            // With zero stacks nothing happens, so holders of any stack count get the same single
            // fake kill per interaction.
            var count = inventory.GetItemCount(instance.ItemDef);
            if (count <= 0)
            {
                return;
            }

            // The dummy is spawned only to supply a HealthComponent for the DamageReport. It is
            // shrunk to zero scale and stripped of its projectile, deploy, stick and timer
            // behaviour so that it does nothing on its own before it is destroyed below.
            GameObject dummy = UnityEngine.Object.Instantiate(deathProjectilePrefab, body.footPosition, Quaternion.identity);
            dummy.transform.localScale = new Vector3(0, 0, 0);
            dummy.GetComponent<DeathProjectile>().baseDuration = 1.1f;
            UnityEngine.Object.Destroy(dummy.GetComponent<DestroyOnTimer>());
            UnityEngine.Object.Destroy(dummy.GetComponent<DeathProjectile>());
            UnityEngine.Object.Destroy(dummy.GetComponent<ApplyTorqueOnStart>());
            UnityEngine.Object.Destroy(dummy.GetComponent<ProjectileDeployToOwner>());
            UnityEngine.Object.Destroy(dummy.GetComponent<Deployable>());
            UnityEngine.Object.Destroy(dummy.GetComponent<ProjectileStickOnImpact>());
            UnityEngine.Object.Destroy(dummy.GetComponent<ProjectileController>());
            dummy.transform.position = body.footPosition;
            // This health component becomes the victim in the fake report, so it has to survive
            // the stripping above.
            var hc = dummy.GetComponent<HealthComponent>();

            // Only the server raises the death, so on-kill effects are not triggered once per
            // client.
            if (NetworkServer.active)
            {
                // With a proc coefficient of 0, the roll in this class's own death handler works
                // out to a 0 percent chance. An interaction therefore never launches a projectile
                // volley itself.
                var damageInfo = new DamageInfo
                {
                    attacker = body.gameObject,
                    crit = body.RollCrit(),
                    damage = body.baseDamage,
                    position = body.footPosition,
                    procCoefficient = 0f,
                    damageType = DamageType.Generic,
                    damageColorIndex = DamageColorIndex.Bleed
                };
                // Reports the holder's base damage as dealt, against the dummy's current combined
                // health.
                var newReport = new DamageReport(damageInfo, hc, damageInfo.damage, hc.combinedHealth);
                GlobalEventManager.instance.OnCharacterDeath(newReport);
            }
            // Its timer was stripped, so the dummy is removed here once the kill is raised.
            UnityEngine.Object.Destroy(dummy);
        }

        /// <summary>
        /// Runs on every character death, including the fake ones raised by the interaction
        /// handler, and may launch one volley per kill.
        /// </summary>
        private void GlobalEventManager_onCharacterDeathGlobal(DamageReport report)
        {
            var damageInfo = report.damageInfo;
            // Kills whose damage chain already carries this item's flag are ignored.
            if (damageInfo.procChainMask.HasProc(boxOfChaosProcType))
            {
                return;
            }
            var victimBody = report.victimBody;
            if (!victimBody)
            {
                return;
            }
            var attackerBody = report.attackerBody;
            if (!attackerBody)
            {
                return;
            }
            var attackerInventory = attackerBody.inventory;
            if (!attackerInventory)
            {
                return;
            }
            var count = attackerInventory.GetItemCount(instance.ItemDef);
            if (count <= 0)
            {
                return;
            }
            CharacterMaster master = attackerBody.master;
            if (!master)
            {
                return;
            }

            // The chance is 30 percent plus 10 per extra stack, scaled by the killing hit's proc
            // coefficient and adjusted by the master's luck. For example, 3 stacks with a
            // coefficient of 1 give 50 percent, and with 0.5 give 25 percent.
            if (Util.CheckRoll((30f + 10f * (count - 1)) * report.damageInfo.procCoefficient, master))
            {
                // The run's treasureRng picks an index, so every table entry has the same chance.
                int index = Run.instance.treasureRng.RangeInt(0, projectileWhitelistToCountMap.Count);
                var projectilePair = projectileWhitelistToCountMap.ElementAt(index);
                var projectile = projectilePair.Key;
                var projCount = projectilePair.Value;
                // The volley starts 5 units above the victim's core, and each later shot rises one
                // more unit.
                var initialFiringPosition = victimBody.corePosition + new Vector3(0, 5, 0);

                // The coroutine runs on the attacker's body, so it stops if that body is destroyed
                // mid-volley.
                attackerBody.StartCoroutine(FireProjectileStandard(attackerBody, initialFiringPosition, projectile, projCount));
                damageInfo.procChainMask.AddProc(boxOfChaosProcType);
            }
        }

        /// <summary>
        /// Fires count shots, one per step, spaced 1/count seconds apart, so every volley spans
        /// about one second. For example, 12 missiles go out roughly 0.083 s apart.
        /// </summary>
        private IEnumerator FireProjectileStandard(CharacterBody attackerBody, Vector3 initialFiringPosition, GameObject projectile, int count)
        {
            for (int j = 0; j < count; j++)
            {
                // Each shot deals 12/count of the attacker's current damage, so a 4-shot volley
                // deals 3x per shot and 12x in total. A fresh proc chain mask is used for each
                // shot.
                FireProjectileInfo fpi = new FireProjectileInfo
                {
                    damage = attackerBody.damage * (12f / count),
                    crit = attackerBody.RollCrit(),
                    damageColorIndex = DamageColorIndex.Bleed,
                    owner = attackerBody.gameObject,
                    position = initialFiringPosition + new Vector3(0, j, 0),
                    projectilePrefab = projectile,
                    force = 0,
                    procChainMask = new ProcChainMask()
                };
                // Gathers hurt boxes within 1000 units of the start point, keeping one per entity.
                // The search is rebuilt for every shot, so later shots see the current positions.
                var search = new SphereSearch() { radius = 1000, origin = initialFiringPosition, queryTriggerInteraction = QueryTriggerInteraction.Ignore, mask = LayerIndex.entityPrecise.mask };
                search.RefreshCandidates();
                search.FilterCandidatesByDistinctHurtBoxEntities();
                HurtBox[] hurtBoxes = search.GetHurtBoxes();
                // Only the attacker's own health component is excluded.
                HurtBox[] filteredHurtBoxes = hurtBoxes.Where(x => x.healthComponent != attackerBody.healthComponent).ToArray();
                HurtBox randomTarget = filteredHurtBoxes.Length > 0 ? filteredHurtBoxes[Run.instance.treasureRng.RangeInt(0, filteredHurtBoxes.Length)] : null;
                // With no candidate, this shot is skipped, but the wait below still runs, so the
                // volley keeps its timing.
                if (randomTarget) // found target
                {
                    fpi.target = randomTarget.gameObject;
                    fpi.rotation = Util.QuaternionSafeLookRotation(randomTarget.transform.position - fpi.position);
                    ProjectileManager.instance.FireProjectile(fpi);
                }
                // The delay between shots is 1/count seconds. For example, 4 shots are 0.25 s
                // apart.
                yield return new WaitForSeconds(1f / count);
            }
            yield return null;
        }
    }
}
