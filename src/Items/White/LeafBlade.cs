/*
 * Registers a white item that keeps slashing enemies in front of its holder and heals the holder
 * for every hit. Hooks builds a green-tinted slash effect from an existing asset and a visible
 * cooldown buff. It then listens for inventory changes so that the server keeps a
 * LeafBladeController matched to the holder's stack. The controller owns a standalone hitbox
 * object and runs an overlap query through it every 0.2 s; that query deals no damage and only
 * gathers hurtboxes. Each gathered enemy without the cooldown buff takes damage, heals the holder
 * and receives the buff for 5 s, which blocks further hits until it expires.
 */
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using QualaRen.VFX;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace QualaRen.Items.White
{
    public class LeafBlade : ItemBase<LeafBlade>
    {
        /// <summary>
        /// Marks enemies that were hit recently; Fire skips any body that carries it.
        /// </summary>
        public static BuffDef cooldownBuff; 
        public static GameObject effect;
        public override string ItemName => "Leaf Blade";

        public override string ConfigName => "Leaf Blade";

        public override string ItemLangTokenName => "LEAF_BLADE";

        public override string ItemPickupDesc => "Nearby enemies get slashed with a sword that heals you.";

        public override string ItemFullDescription =>
            "Nearby enemies get <style=cIsDamage>slashed</style> with a <style=cIsDamage>sword</style> that <style=cIsHealing>heals</style> you for <style=cIsHealing>2%</style> <style=cStack>(+2% per stack)</style> of <style=cIsHealing>maximum health</style> and deals <style=cIsDamage>200%</style> <style=cStack>(+200% per stack)</style> base damage. The <style=cIsDamage>sword</style> cannot hit the same enemy twice for <style=cIsUtility>5</style> seconds.";

        public override string ItemLore => "";
        public override ItemTier Tier => ItemTier.Tier1;
        public override GameObject ItemModel => null;
        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true;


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
            // The asset is cloned, so the changes below leave the original slash untouched.
            effect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/Assassin2/AssassinSlash.prefab").WaitForCompletion(), "Leaf Blade Effect", false);
            // Removing this component means the 0.2 s particle lifetimes set below are not
            // rescaled by it.
            Object.Destroy(effect.GetComponent<ScaleParticleSystemDuration>());
            var effectComponent = effect.GetComponent<EffectComponent>();
            // Lets EffectData.scale, which is 1.3 in Fire, set the effect's size.
            effectComponent.applyScale = true;
            var swipe = effect.transform.GetChild(0);
            var particleSys = swipe.GetComponent<ParticleSystem>();
            var mainModule = particleSys.main;
            mainModule.startLifetime = 0.2f;
            var rotationOverLifetime = particleSys.rotationOverLifetime;
            rotationOverLifetime.zMultiplier = 1.1f;
            var renderer = swipe.GetComponent<ParticleSystemRenderer>();
            // The material is instantiated so that the tint change does not alter the shared
            // material asset.
            var material = Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Merc/matMercSwipe2.mat").WaitForCompletion());
            material.SetColor("_TintColor", new Color32(26, 58, 26, 255));
            renderer.material = material;
            var particleSys2 = effect.transform.GetChild(1).GetComponent<ParticleSystem>();
            var mainModule2 = particleSys2.main;
            mainModule2.startLifetime = 0.2f;
            var rotationOverLifetime2 = particleSys2.rotationOverLifetime;
            rotationOverLifetime2.zMultiplier = 1.13f;

            // The effect has to be registered before EffectManager can spawn it.
            ContentAddition.AddEffect(effect);
            
            cooldownBuff = ScriptableObject.CreateInstance<BuffDef>();
            cooldownBuff.name = "Leaf Blade Cooldown";
            cooldownBuff.isHidden = false;
            cooldownBuff.isDebuff = false;
            cooldownBuff.isCooldown = true;
            cooldownBuff.buffColor = new Color(0.4014f, 0.4014f, 0.4014f, 1);
            cooldownBuff.iconSprite = Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/Base/LunarSkillReplacements/bdLunarDetonationCharge.asset")
                .WaitForCompletion().iconSprite;
            ContentAddition.AddBuffDef(cooldownBuff);
            
            

            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
        }

        /// <summary>
        /// Runs only on the server. AddItemBehavior adds or updates the controller while the count
        /// is positive and removes it at zero, so every inventory change brings its stack up to
        /// date.
        /// </summary>
        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody characterBody)
        {
            if (NetworkServer.active)
            {
                characterBody.AddItemBehavior<LeafBladeController>(characterBody.inventory.GetItemCount(instance.ItemDef));
            }
        }
    }
    
    public class LeafBladeController : CharacterBody.ItemBehavior
    {
        public OverlapAttack overlapAttack;
        public ModelLocator modelLocator;
        public Transform modelTransform;
        public GameObject leafBladeObject;
        public HitBoxGroup hitBoxGroup;
        public HitBox hitBox;

        /// <summary>
        /// These defaults are overwritten from the stack in Start and again on each firing.
        /// </summary>
        public float healing = 0.025f;
        public float damage = 2;
        public float interval = 0.2f;
        /// <summary>
        /// Seconds since the last firing. It is reset to zero rather than reduced by the interval,
        /// so any leftover time is dropped.
        /// </summary>
        public float timer;
        /// <summary>
        /// A reused buffer of hurtboxes, cleared at the end of each Fire.
        /// </summary>
        public List<HurtBox> hitList = new();

        /// <summary>
        /// Limits the slash effect and its sound to one per firing, however many enemies are hit.
        /// </summary>
        public bool hasFired;
        public void Start()
        {
            // For example, stack 3 gives healing of 0.075 of maximum health and a damage
            // multiplier of 6.
            healing = 0.025f * stack;
            damage = 2f * stack;

            Main.ModLogger.LogError($"stack is {stack}");
            Main.ModLogger.LogError($"damage is {damage}");
            modelLocator = GetComponent<ModelLocator>();
            modelTransform = modelLocator?.modelTransform;
            
            // Without a model transform no hitbox object is created, and the overlap attack in
            // Fire then runs without a hitbox group.
            if (modelTransform && leafBladeObject == null)
            {
                leafBladeObject = new GameObject("Leaf Blade Object")
                {
                    layer = LayerIndex.defaultLayer.intVal,
                };
                // The object's scale sets the hitbox's size to 9 by 6 by 9 units.
                leafBladeObject.transform.localScale = new Vector3(9, 6, 9);
                hitBox = leafBladeObject.AddComponent<HitBox>();
                hitBoxGroup = leafBladeObject.AddComponent<HitBoxGroup>();
                hitBoxGroup.groupName = "Leaf Blade HitBox Group";
                hitBoxGroup.hitBoxes = new[]
                {
                    hitBox,
                };
            }
        }

        public void FixedUpdate()
        {
            timer += Time.fixedDeltaTime;
            if (timer >= interval)
            {
                // Recomputed on every firing, so a changed stack takes effect without restarting
                // the controller.
                healing = 0.025f * stack;
                damage = 2f * stack;
                StartCoroutine(Fire());
                timer = 0;
            }
        }

        public IEnumerator Fire()
        {
            // A new OverlapAttack is made each time, so its own record of targets already hit
            // never carries over, and the 5 s buff is the only limit on repeat hits. Zero damage,
            // no proc and the Silent type make it a pure target query.
            overlapAttack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = TeamComponent.GetObjectTeam(gameObject),
                damage = 0,
                forceVector = Vector3.zero,
                pushAwayForce = 0,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                procCoefficient = 0,
                isCrit = body.RollCrit(),
                damageType = DamageType.Silent,
            };

            if (leafBladeObject && body.inputBank)
            {
                // The box is placed at the model and turned toward the aim direction, so it covers
                // the area in front of where the holder aims.
                leafBladeObject.transform.forward = body.inputBank.aimDirection;
                leafBladeObject.transform.position = modelTransform.position;
                overlapAttack.hitBoxGroup = leafBladeObject.GetComponent<HitBoxGroup>();
            }
            // Fills hitList with the hurtboxes the query found this step.
            overlapAttack.Fire(hitList);

            for (int i = 0; i < hitList.Count; i++)
            {
                var hit = hitList[i];
                var hc = hit.healthComponent;
                var victimBody = hc.body;
                if (victimBody.HasBuff(LeafBlade.cooldownBuff))
                {
                    continue;
                }
                
                if (NetworkServer.active)
                {
                    // Damage is the holder's damage stat times the stack multiplier: a holder with
                    // 12 damage at stack 2 deals 12 × 4 = 48. It crits if the roll made when the
                    // query was built succeeded.
                    var info = new DamageInfo
                    {
                        attacker = gameObject,
                        crit = overlapAttack.isCrit,
                        procCoefficient = 0,
                        damage = body.damage * damage,
                        force = Vector3.zero,
                        position = victimBody.corePosition,
                        inflictor = gameObject,
                        damageType = DamageType.Generic,
                    };

                    
            
                    hc.TakeDamage(info);
                    // Heals once per enemy struck, so two targets at stack 2 restore 2 × 5% = 10%
                    // of maximum health.
                    body.healthComponent.HealFraction(healing, default);
                }
            
                if (!hasFired)
                {
                    var data = new EffectData
                    {
                        scale = 1.3f,
                        origin = body.corePosition,
                        rotation = Quaternion.identity,
                    };
                    EffectManager.SpawnEffect(LeafBlade.effect, data, true);
                    Util.PlaySound("Play_acrid_m1_slash", gameObject);
                    hasFired = true;
                }
                                
                // Starts the 5 s lockout that the check at the top of the loop reads.
                victimBody.AddTimedBuffAuthority(LeafBlade.cooldownBuff.buffIndex, 5f);
            }

            // Clearing here stops the next firing from processing this step's targets again.
            hitList.Clear();
            hasFired = false;
            yield return null;
        }

        public void OnDestroy()
        {
            // The hitbox object stands alone in the scene, so it goes with the controller.
            Destroy(leafBladeObject);
        }
    }
}
