/*
 * Implements an item that spawns monster-team constructs near an interactable when its holder
 * activates one. When such a construct dies with an attacker, 24 homing fireballs are fired upward
 * from where it was. Hooks builds the projectile prefab, a cloned construct body and master with a
 * rebuilt hurtbox, and a zero-cost spawn card, then subscribes to the interaction and death
 * events. GetBodyIndex runs once BodyCatalog is ready and records the clone's index. The construct
 * state hooks and the death handler compare bodies against that index, so only the clones are
 * affected.
 */
using BepInEx.Configuration;
using EntityStates.MinorConstruct;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Navigation;
using RoR2.Projectile;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.Items.Red
{
    public class Sapling : ItemBase<Sapling>
    {
        public override string ItemName => "Sapling";

        public override string ConfigName => "Sapling";

        public override string ItemLangTokenName => "SAPLING";

        public override string ItemPickupDesc => "Activating an interactable spawns catalysts that shoot Thqwibs on death.";

        public override string ItemFullDescription => $"Activating an interactable spawns <style=cIsDamage>3</style> <style=cStack>(+2 per stack)</style> <style=cIsDamage>catalysts</style> that shoot <style=cIsDamage>24 Thqwibs</style> on death for <style=cIsDamage>200%</style> base damage each.";

        public override string ItemLore => "";

        public override ItemTier Tier => ItemTier.Tier3;

        public override GameObject ItemModel => null;

        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true;

        /// <summary>
        /// Master cloned from the squid turret master, with its body swapped for the cloned
        /// construct body; spawned through uselessConstructSpawnCard.
        /// </summary>
        public static GameObject uselessConstruct;

        public static CharacterSpawnCard uselessConstructSpawnCard;

        /// <summary>
        /// Set by GetBodyIndex; until then it holds its default value, which the state hooks and
        /// death handler compare against.
        /// </summary>
        public static BodyIndex uselessConstructBodyIndex;

        /// <summary>
        /// Projectile prefab built in Hooks and fired 24 times per construct death by
        /// SpawnProjectiles.
        /// </summary>
        public static GameObject thqwib;

        /// <summary>
        /// Runs after BodyCatalog initialization and looks the body up by the name given to the
        /// cloned body in Hooks, so that name and this string must stay identical.
        /// </summary>
        [SystemInitializer(typeof(BodyCatalog))]
        public static void GetBodyIndex()
        {
            uselessConstructBodyIndex = BodyCatalog.FindBodyIndex("Sapling Useless Construct Body");
        }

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
            // fireball
            thqwib = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FireballsOnHit/FireMeatBall.prefab").WaitForCompletion(), "Sapling Thqwib");

            // The clone keeps the fireball prefab's components; those fetched here are changed in
            // place on the clone.
            ProjectileController projController = thqwib.GetComponent<ProjectileController>();

            // The ghost clone is created without network registration; it only supplies visuals,
            // and the projectile itself is registered further down.
            GameObject ghost = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Scav/ScavSackGhost.prefab").WaitForCompletion(), "Sapling Thqwib Ghost", false);
            ghost.transform.localScale = Vector3.one * 0.5f;
            projController.ghostPrefab = ghost;

            // Replaces the impact effect and child projectile prefab, and sets a 7.5 m blast whose
            // proc coefficient of 0.1 limits item procs per impact.
            ProjectileImpactExplosion piE = thqwib.GetComponent<ProjectileImpactExplosion>();
            piE.impactEffect = VFX.Sapling.impact;
            piE.childrenProjectilePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Beetle/BeetleQueenAcid.prefab").WaitForCompletion();
            piE.blastRadius = 7.5f;
            piE.blastProcCoefficient = 0.1f;

            ProjectileDamage projDamage = thqwib.GetComponent<ProjectileDamage>();
            projDamage.damageType = DamageType.Generic;

            // Homing works in three parts: the target component stores the target, the finder
            // fills it, and the steer component turns toward it at 400 degrees per second.
            thqwib.AddComponent<ProjectileTargetComponent>();

            ProjectileSteerTowardTarget projSteer = thqwib.AddComponent<ProjectileSteerTowardTarget>();
            projSteer.rotationSpeed = 400f;

            // Searches every 0.1 s in a 13 m, 90 degree cone. Once it has a target it stops
            // searching and never drops it, with no line-of-sight test and no altitude filter.
            ProjectileDirectionalTargetFinder projDirectedTargetFinder = thqwib.AddComponent<ProjectileDirectionalTargetFinder>();
            projDirectedTargetFinder.lookRange = 13f;
            projDirectedTargetFinder.lookCone = 90f;
            projDirectedTargetFinder.targetSearchInterval = 0.1f;
            projDirectedTargetFinder.onlySearchIfNoTarget = true;
            projDirectedTargetFinder.allowTargetLoss = false;
            projDirectedTargetFinder.testLoS = false;
            projDirectedTargetFinder.ignoreAir = false;
            projDirectedTargetFinder.flierAltitudeTolerance = float.PositiveInfinity;

            // Registration and content addition must happen here in setup, before FireProjectile
            // ever uses the prefab.
            PrefabAPI.RegisterNetworkPrefab(thqwib);
            ContentAddition.AddProjectile(thqwib);

            uselessConstruct = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Squid/SquidTurretMaster.prefab").WaitForCompletion(), "Sapling Useless Construct Master");

            // The cloned body gets the component that re-enables its main hurtbox on Start.
            GameObject constructBody = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/MinorConstructBody.prefab").WaitForCompletion(), "Sapling Useless Construct Body");
            constructBody.AddComponent<SaplingFuckOffController>();

            Transform model = constructBody.GetComponent<ModelLocator>()._modelTransform;
            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            // The original hurtbox is the "Hurtbox" sibling of the first child-locator transform.
            // It is moved to the default layer and loses its HurtBox and collider, so it no longer
            // registers hits.
            Transform bodyTrans = childLocator.transformPairs[0].transform.parent.Find("Hurtbox");
            bodyTrans.gameObject.layer = LayerIndex.defaultLayer.intVal;
            UnityEngine.Object.Destroy(bodyTrans.GetComponent<HurtBox>());
            UnityEngine.Object.Destroy(bodyTrans.GetComponent<SphereCollider>());

            // The fourth child-locator transform becomes the only hurtbox: a 1.61 m sphere on the
            // entityPrecise layer, bound to the body's HealthComponent. It also becomes the
            // group's main hurtbox, which the added controller later enables as hurtBoxes[0].
            Transform hurtbox = childLocator.transformPairs[3].transform;
            hurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            SphereCollider sphere = hurtbox.gameObject.AddComponent<SphereCollider>();
            sphere.material = null;
            sphere.isTrigger = false;
            sphere.center = Vector3.zero;
            sphere.radius = 1.61f;
            HurtBox hb = hurtbox.gameObject.AddComponent<HurtBox>();
            hb.healthComponent = constructBody.GetComponent<HealthComponent>();
            hb.isBullseye = true;
            hb.isSniperTarget = true;
            hb.damageModifier = HurtBox.DamageModifier.Normal;
            HurtBoxGroup hbg = model.GetComponent<HurtBoxGroup>();
            hbg.hurtBoxes = new HurtBox[] { hb };
            hbg.mainHurtBox = hb;

            PrefabAPI.RegisterNetworkPrefab(constructBody);
            ContentAddition.AddBody(constructBody);

            CharacterMaster master = uselessConstruct.GetComponent<CharacterMaster>();
            master.bodyPrefab = constructBody;

            // Removes the master's skill driver named FireAtEnemy; First throws if no driver has
            // that name.
            UnityEngine.Object.Destroy(uselessConstruct.GetComponents<AISkillDriver>().Where(x => x.customName == "FireAtEnemy").First());

            PrefabAPI.RegisterNetworkPrefab(uselessConstruct);
            ContentAddition.AddMaster(uselessConstruct);

            // Zero director cost, so spawning it spends no credits; ground node graph with a human
            // hull, elites allowed, prefab set to the cloned master.
            uselessConstructSpawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            uselessConstructSpawnCard.directorCreditCost = 0;
            uselessConstructSpawnCard.eliteRules = SpawnCard.EliteRules.Default;
            uselessConstructSpawnCard.noElites = false;
            uselessConstructSpawnCard.forbiddenAsBoss = false;
            uselessConstructSpawnCard.forbiddenFlags = NodeFlags.None;
            uselessConstructSpawnCard.requiredFlags = NodeFlags.None;
            uselessConstructSpawnCard.nodeGraphType = MapNodeGroup.GraphType.Ground;
            uselessConstructSpawnCard.hullSize = HullClassification.Human;
            uselessConstructSpawnCard.sendOverNetwork = false;
            uselessConstructSpawnCard.prefab = uselessConstruct;

            // Interactions start construct spawning; deaths of the clones start the fireball
            // burst.
            GlobalEventManager.OnInteractionsGlobal += GlobalEventManager_OnInteractionsGlobal;
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;

            // Each hook runs the original state method unless the body is the clone. For the
            // clone, the hide and reveal behavior of MinorConstruct states is skipped, while other
            // minor constructs keep it.
            On.EntityStates.MinorConstruct.Hidden.OnEnter += Hidden_OnEnter;
            On.EntityStates.MinorConstruct.Hidden.FixedUpdate += Hidden_FixedUpdate;
            On.EntityStates.MinorConstruct.Hidden.OnExit += Hidden_OnExit;
            On.EntityStates.MinorConstruct.BaseHideState.OnExit += BaseHideState_OnExit;
            On.EntityStates.MinorConstruct.Revealed.FixedUpdate += Revealed_FixedUpdate;
        }

        /// <summary>
        /// Skips the Revealed state's per-tick logic for the clone only.
        /// </summary>
        private void Revealed_FixedUpdate(On.EntityStates.MinorConstruct.Revealed.orig_FixedUpdate orig, Revealed self)
        {
            if (self.characterBody.bodyIndex != uselessConstructBodyIndex)
            {
                orig(self);
            }
        }

        /// <summary>
        /// Skips BaseHideState exit logic for the clone only.
        /// </summary>
        private void BaseHideState_OnExit(On.EntityStates.MinorConstruct.BaseHideState.orig_OnExit orig, BaseHideState self)
        {
            if (self.characterBody.bodyIndex != uselessConstructBodyIndex)
            {
                orig(self);
            }
        }

        /// <summary>
        /// Skips Hidden exit logic for the clone only.
        /// </summary>
        private void Hidden_OnExit(On.EntityStates.MinorConstruct.Hidden.orig_OnExit orig, Hidden self)
        {
            if (self.characterBody.bodyIndex != uselessConstructBodyIndex)
            {
                orig(self);
            }
        }

        /// <summary>
        /// Skips Hidden per-tick logic for the clone only.
        /// </summary>
        private void Hidden_FixedUpdate(On.EntityStates.MinorConstruct.Hidden.orig_FixedUpdate orig, Hidden self)
        {
            if (self.characterBody.bodyIndex != uselessConstructBodyIndex)
            {
                orig(self);
            }
        }

        /// <summary>
        /// Skips Hidden entry logic for the clone only.
        /// </summary>
        private void Hidden_OnEnter(On.EntityStates.MinorConstruct.Hidden.orig_OnEnter orig, Hidden self)
        {
            if (self.characterBody.bodyIndex != uselessConstructBodyIndex)
            {
                orig(self);
            }
        }

        /// <summary>
        /// Fires only for clone deaths that have both an attacker body and a victim body. The
        /// coroutine runs on the attacker, so it stops if the attacker's object is destroyed or
        /// disabled.
        /// </summary>
        private void GlobalEventManager_onCharacterDeathGlobal(DamageReport report)
        {
            CharacterBody attackerBody = report.attackerBody;
            if (!attackerBody)
            {
                return;
            }

            CharacterBody victimBody = report.victimBody;
            if (!victimBody)
            {
                return;
            }

            // The killing hit's crit flag is passed on, so all 24 projectiles share it.
            DamageInfo info = report.damageInfo;

            if (victimBody.bodyIndex == uselessConstructBodyIndex)
            {
                attackerBody.StartCoroutine(SpawnProjectiles(attackerBody, victimBody, info));
            }
        }

        /// <summary>
        /// Fires 24 projectiles 0.1 s apart, about 2.4 s in total, from a 1 m ring. The ring's
        /// center is computed once at the start.
        /// </summary>
        IEnumerator SpawnProjectiles(CharacterBody attackerBody, CharacterBody victimBody, DamageInfo info)
        {
            // With a motor, the center sits half the capsule height plus 2 above the body; a
            // capsule height of 2 gives 3 units up. Without a motor it sits 2 above the transform.
            Vector3 offset = victimBody.characterMotor ? victimBody.transform.position + Vector3.up * (victimBody.characterMotor.capsuleHeight * 0.5f + 2) : victimBody.transform.position + Vector3.up * 2f;

            // One speed is rolled per burst, so all 24 projectiles share it.
            float randomSpeed = UnityEngine.Random.Range(45f, 55f);

            for (int i = 0; i < 24; i++)
            {
                yield return new WaitForSeconds(0.1f);

                // Angle steps of 2π/24, which is 15 degrees. At i = 6 the angle is π/2, giving sin
                // 1 and cos 0, so that projectile starts 1 unit along +x from the center.
                float posAdd = i * Mathf.PI * 2 / 24f;

                // Each projectile deals twice the attacker's damage, which is the 200% in the
                // description. It is aimed mostly upward with a random horizontal tilt of up to
                // 0.15, and the target finder then steers it.
                FireProjectileInfo fpi = new FireProjectileInfo
                {
                    damage = attackerBody.damage * 2f,
                    crit = info.crit,
                    owner = attackerBody.gameObject,
                    position = offset + new Vector3(1 * Mathf.Sin(posAdd), 0, 1 * Mathf.Cos(posAdd)),
                    procChainMask = default,
                    projectilePrefab = thqwib,
                    damageColorIndex = DamageColorIndex.Bleed,
                    rotation = Util.QuaternionSafeLookRotation(new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 1f, UnityEngine.Random.Range(-0.15f, 0.15f))),
                    speedOverride = randomSpeed,
                    useSpeedOverride = true
                };
                ProjectileManager.instance.FireProjectile(fpi);
            }
            yield return null;
        }

        /// <summary>
        /// Each guard exits early; only bodies that hold at least one stack reach the coroutine.
        /// </summary>
        private void GlobalEventManager_OnInteractionsGlobal(Interactor interactor, IInteractable interactable, GameObject interactableObject)
        {
            if (!interactableObject)
            {
                return;
            }

            if (!Utils.IsActualInteractable(interactableObject))
            {
                return;
            }

            if (!interactor)
            {
                return;
            }

            CharacterBody body = interactor.GetComponent<CharacterBody>();

            if (!body)
            {
                return;
            }

            Inventory inventory = body.inventory;

            if (!inventory)
            {
                return;
            }

            int stack = inventory.GetItemCount(instance.ItemDef);

            if (stack <= 0)
            {
                return;
            }

            // The stack count is captured now, so later inventory changes do not alter this spawn
            // batch.
            body.StartCoroutine(SpawnConstructs(interactor, interactableObject, stack));
        }

        /// <summary>
        /// amount = 3 + 2 × (stack − 1): 1 stack gives 3 constructs and 3 stacks give 7. The spawns
        /// are spread over 0.75 s, so 7 constructs come about 0.107 s apart.
        /// </summary>
        IEnumerator SpawnConstructs(Interactor interactor, GameObject interactableObject, int stack)
        {
            int amount = 3 + (2 * (stack - 1));

            for (int x = 0; x < amount; x++)
            {
                yield return new WaitForSeconds(0.75f / amount);

                // Placement is approximate, between 5 m and 30 + 2 × stack m from the
                // interactable; 3 stacks give a 36 m maximum.
                DirectorPlacementRule placementRule = new DirectorPlacementRule
                {
                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                    minDistance = 5f,
                    maxDistance = (30f + 2f * stack),
                    position = interactableObject.transform.position,
                    preventOverhead = false
                };

                // Spawns on the monster team with the interactor as summoner. The spawn result is
                // ignored, so a failed placement just yields fewer constructs.
                DirectorSpawnRequest spawnRequest = new DirectorSpawnRequest(uselessConstructSpawnCard, placementRule, RoR2Application.rng);
                spawnRequest.teamIndexOverride = TeamIndex.Monster;
                spawnRequest.summonerBodyObject = interactor.gameObject;

                DirectorCore.instance.TrySpawnObject(spawnRequest);
            }

            yield return null;
        }
    }
}
