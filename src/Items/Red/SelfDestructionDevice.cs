/*
 * While any player holds the item, damaging a non-player body attaches a controller to it. Once
 * that body's health drops to a threshold, the controller counts down with ticking sounds and an
 * overlay, then fires a player-team blast and kills the body. The static playerItemCount is
 * refreshed on player inventory changes. It gates attaching and is read in the controller's Start
 * to scale timer, damage and radius. Attacker and crit are filled in by a delayed coroutine, and
 * the explosion waits until they are set.
 */
using BepInEx.Configuration;
using R2API;
using RoR2;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace QualaRen.Items.Red
{
    public class SelfDestructionDevice : ItemBase<SelfDestructionDevice>
    {
        public override string ItemName => "Self Destruction Device";

        public override string ConfigName => "Self Destruction Device";

        public override string ItemLangTokenName => "SELF_DESTRUCTION_DEVICE";

        public override string ItemPickupDesc => "Low health enemies passively explode in a large radius.";

        public override string ItemFullDescription => $"Enemies below <style=cIsHealth>33%</style> maximum health <style=cIsHealth>die</style> after <style=cIsDamage>{time} seconds</style> <style=cStack>(-20% per stack)</style> and <style=cIsDamage>explode</style> for <style=cIsDamage>1000%</style> <style=cStack>(+500% per stack)</style> base damage in a <style=cIsDamage>16m</style> <style=cStack>(+4m per stack)</style> radius.";

        public override string ItemLore => "";

        public override ItemTier Tier => ItemTier.Tier3;

        public override GameObject ItemModel => null;

        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true;

        /// <summary>
        /// Team-wide stack total over all players, not per attacker; all controllers scale from it.
        /// </summary>
        public static int playerItemCount = 0;

        /// <summary>
        /// Base countdown in seconds, used by the description and by the controller's Start.
        /// </summary>
        public static float time = 3f;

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
            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
        }

        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {
            CharacterBody attackerBody = report.attackerBody;
            if (!attackerBody)
            {
                return;
            }

            if (!attackerBody.gameObject)
            {
                return;
            }

            CharacterBody victimBody = report.victimBody;
            if (!victimBody)
            {
                return;
            }

            // Any damage from any attacker attaches the controller to a non-player victim while at
            // least one player holds the item.
            if (playerItemCount > 0 && TeamComponent.GetObjectTeam(victimBody.gameObject) != TeamIndex.Player)
            {
                // A victim gets at most one controller. Every qualifying hit still starts another
                // SetUpValues, so the last one to finish decides attacker and crit.
                if (victimBody.GetComponent<SelfDestructionController>() == null)
                {
                    victimBody.gameObject.AddComponent<SelfDestructionController>();
                }

                SelfDestructionController SDC = victimBody.GetComponent<SelfDestructionController>();

                // Started on the attacker and runs about 0.1 s later, after Start has run; until
                // then the controller keeps its defaults and no attacker, so a countdown that is
                // already over waits for it before exploding.
                attackerBody.StartCoroutine(SetUpValues(SDC, attackerBody, victimBody));
            }
        }

        /// <summary>
        /// Crit is rolled here for each hit. The threshold is 0.33, plus the attacker's elite
        /// execute fraction for elite victims; a fraction of 0.2 would make it 0.53.
        /// </summary>
        IEnumerator SetUpValues(SelfDestructionController selfDestructionController, CharacterBody attackerBody, CharacterBody victimBody)
        {
            yield return new WaitForSeconds(0.1f);

            selfDestructionController.attacker = attackerBody.gameObject;
            selfDestructionController.attackerBody = attackerBody;

            selfDestructionController.crit = attackerBody.RollCrit();
            selfDestructionController.fraction = 0.33f + (victimBody.isElite ? attackerBody.executeEliteHealthFraction : 0);
            yield return null;
        }

        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody body)
        {
            TeamComponent teamComponent = body.teamComponent;

            if (!teamComponent)
            {
                return;
            }

            // Only player inventory changes trigger a recount.
            if (teamComponent.teamIndex != TeamIndex.Player)
            {
                return;
            }

            // Recounts across the whole player team after any player's inventory changes.
            playerItemCount = Util.GetItemCountForTeam(TeamIndex.Player, instance.ItemDef.itemIndex, true, true);
        }
    }

    /// <summary>
    /// Per-victim countdown and explosion, driven from FixedUpdate and configured once in Start
    /// from the global stack count.
    /// </summary>
    public class SelfDestructionController : MonoBehaviour
    {
        public CharacterBody body;
        public HealthComponent healthComponent;
        public TeamComponent teamComponent;

        public GameObject attacker;
        public CharacterBody attackerBody;
        public bool crit;

        /// <summary>
        /// Defaults only; Start replaces them from playerItemCount.
        /// </summary>
        public float timer = 3f;
        public float duration = 3f;
        public float damage = 10f;
        public float radius = 16f;

        public bool hasExploded = false;
        /// <summary>
        /// Latches once health hits the threshold, so later healing does not stop the countdown.
        /// </summary>
        public bool wasBelowThreshold = false;
        public bool hasAddedOverlay = false;

        public float soundTimer = 0f;
        public float soundInterval = 0.2f;
        public int soundPlays = 0;

        public float fraction = 0.33f;

        public ModelLocator modelLocator;
        public Transform modelTrans;

        public void Start()
        {
            body = GetComponent<CharacterBody>();
            teamComponent = body.teamComponent;
            healthComponent = body.healthComponent;

            // Each extra stack cuts 0.6 s: 3 stacks give 1.8 s, and 6 stacks give 0 so the
            // explosion fires as soon as the attacker is set.
            timer = SelfDestructionDevice.time - (0.6f * (SelfDestructionDevice.playerItemCount - 1));
            duration = SelfDestructionDevice.time - (0.6f * (SelfDestructionDevice.playerItemCount - 1));
            // Damage multiplier is 10 + 5 per extra stack, so 2 stacks give 15 (1500%). Radius is
            // the body's own radius plus 16 + 4 per extra stack, so 3 stacks on a body of radius 1
            // give 25 m.
            damage = 10f + (5f * (SelfDestructionDevice.playerItemCount - 1));
            radius = body.radius + (16f + (4f * (SelfDestructionDevice.playerItemCount - 1)));

            modelLocator = body.modelLocator;

            if (modelLocator)
            {
                modelTrans = modelLocator.modelTransform;
            }
        }

        public void FixedUpdate()
        {
            if (healthComponent.combinedHealthFraction <= fraction)
            {
                wasBelowThreshold = true;
            }

            // Death removes the controller, and OnDestroy then clears the overlays.
            if (!healthComponent.alive)
            {
                Destroy(this);
            } else if (wasBelowThreshold)
            {
                soundTimer += Time.fixedDeltaTime;

                // Ticks every 0.2 s while soundPlays ≤ 5 × duration; a 3 s duration allows plays
                // numbered 0 through 15, which is 16 ticks.
                if (soundTimer >= soundInterval && soundPlays <= 5f * duration)
                {
                    Util.PlaySound("Play_item_proc_stickyBomb_countdown", gameObject);
                    soundTimer = 0;
                    soundPlays++;
                }

                // Added once, lasting 3.3 × duration, with alpha easing from 1 to 0.
                if (!hasAddedOverlay)
                {
                    if (modelTrans)
                    {
                        TemporaryOverlay overlay = modelTrans.gameObject.AddComponent<TemporaryOverlay>();
                        overlay.duration = duration * 3.3f;
                        overlay.animateShaderAlpha = true;
                        overlay.alphaCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
                        overlay.destroyComponentOnEnd = true;
                        overlay.originalMaterial = QualaRen.VFX.SelfDestructionDevice.deathMat;
                        overlay.AddToCharacerModel(modelTrans.GetComponent<CharacterModel>());
                    }

                    hasAddedOverlay = true;
                }

                // The timer keeps falling past zero; the explosion fires on the first tick where
                // attackerBody has been set.
                timer -= Time.fixedDeltaTime;

                if (timer <= 0f && !hasExploded && attackerBody is not null)
                {
                    Explode();
                    hasExploded = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The effects are transmitted to all clients. The blast is fired only by the object's
        /// authority, and the kill happens only on the server, credited to the stored attacker.
        /// </summary>
        public void Explode()
        {
            EffectData effect = new EffectData
            {
                scale = radius,
                origin = body.corePosition,
            };

            EffectManager.SpawnEffect(QualaRen.VFX.SelfDestructionDevice.explosionVFX, effect, true);
            EffectManager.SpawnEffect(QualaRen.VFX.SelfDestructionDevice.volatileBatteryExplosionVFX, effect, true);

            Util.PlaySound("Play_item_proc_guillotine", gameObject);

            if (Util.HasEffectiveAuthority(gameObject))
            {
                // Base damage is the attacker's damage × the multiplier; an attacker with 20
                // damage at 1 stack deals 200. There is no falloff, and the player team index
                // decides who the blast can hit.
                BlastAttack blast = new BlastAttack
                {
                    attacker = attacker,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    baseDamage = attackerBody.damage * damage,
                    baseForce = 0,
                    bonusForce = Vector3.zero,
                    crit = crit,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageType.Generic,
                    falloffModel = BlastAttack.FalloffModel.None,
                    inflictor = attacker,
                    position = body.corePosition,
                    procChainMask = default,
                    procCoefficient = 1f,
                    radius = radius,
                    teamIndex = TeamIndex.Player
                };
                blast.Fire();
            }

            if (NetworkServer.active)
            {
                healthComponent.Suicide(attacker, attacker, DamageType.Generic);
            }
        }

        /// <summary>
        /// Removes every TemporaryOverlay on the model, not only the one this controller added.
        /// </summary>
        private void OnDestroy()
        {
            if (hasAddedOverlay)
            {
                if (modelTrans)
                {
                    TemporaryOverlay[] overlays = modelTrans.GetComponents<TemporaryOverlay>();

                    if (overlays.Length > 0)
                    {
                        foreach (TemporaryOverlay overlay in overlays)
                        {
                            Destroy(overlay);
                        }
                    }
                }
            }
        }
    }
}
