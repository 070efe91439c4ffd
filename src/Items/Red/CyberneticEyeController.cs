/*
 * Drives the holder's laser on the server. Every 5/stack seconds it goes through all tagged
 * non-player bodies in the holder's line of sight, flashes an overlay on each and rolls that
 * enemy's own chance. A hit starts a delayed laser and explosion, and a miss raises that enemy's
 * chance by one point for later rolls.
 */
using RoR2;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace QualaRen.Items.Red
{
    public class CyberneticEyeController : CharacterBody.ItemBehavior
    {
        public void Start()
        {
            // The tracker is created here and disposed in OnDestroy. Its origin is refreshed on
            // every physics step.
            losTracker = new CharacterLosTracker()
            {
                enabled = true
            };
        }

        public float timer;
        public float interval;
        /// <summary>
        /// A multiplier on the holder's damage, not a flat amount: 50 means each laser hits for 50
        /// times body.damage.
        /// </summary>
        public float damage = 50f;
        public CharacterLosTracker losTracker;

        public void FixedUpdate()
        {
            // Only the server rolls; the lasers it spawns are sent to every client, so all peers
            // see the same hits.
            if (!NetworkServer.active)
            {
                return;
            }

            timer += Time.fixedDeltaTime;
            // The interval is recomputed each step from the stack. For example, 1 stack gives 5 s,
            // 2 give 2.5 s and 4 give 1.25 s.
            interval = 5f / stack;
            losTracker.origin = base.transform.position;
            losTracker.Step();
            if (timer >= interval)
            {
                var readOnlyCollection = CharacterBody.readOnlyInstancesList;
                var playedSoundFirstLaser = false;
                var playedSoundMiss = false;
                for (int i = 0; i < readOnlyCollection.Count; i++)
                {
                    var currentBody = readOnlyCollection[i];
                    if (!currentBody.teamComponent)
                    {
                        continue;
                    }
                    if (currentBody.teamComponent.teamIndex == TeamIndex.Player)
                    {
                        continue;
                    }
                    var enemyController = currentBody.GetComponent<CyberneticEyeEnemyController>();
                    if (!enemyController)
                    {
                        continue;
                    }
                    // Only enemies the tracker currently sees are flashed and rolled.
                    if (losTracker.CheckBodyHasLos(currentBody))
                    {
                        var modelLocator = currentBody.modelLocator;
                        if (modelLocator)
                        {
                            var modelTransform = modelLocator.modelTransform;
                            if (modelTransform)
                            {
                                var temporaryOverlay = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
                                temporaryOverlay.duration = 1f;
                                temporaryOverlay.animateShaderAlpha = true;
                                temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                                temporaryOverlay.destroyComponentOnEnd = true;
                                temporaryOverlay.originalMaterial = VFX.CyberneticEye.tryProcMat;
                                temporaryOverlay.AddToCharacerModel(modelTransform.GetComponent<CharacterModel>());
                            }
                        }
                        // The chance is read as a percent, starting at 1 for each enemy.
                        if (Util.CheckRoll(enemyController.chance))
                        {
                            // The hit sound plays at most once per sweep, and setting the miss
                            // flag too keeps the failure sound silent for the rest of that sweep.
                            if (!playedSoundFirstLaser)
                            {
                                Util.PlaySound("Play_item_lunar_specialReplace_explode", currentBody.gameObject);
                                Util.PlaySound("Play_item_lunar_specialReplace_explode", currentBody.gameObject);
                                Util.PlaySound("Play_item_lunar_specialReplace_explode", currentBody.gameObject);
                                Util.PlaySound("Play_item_lunar_specialReplace_explode", currentBody.gameObject);
                                playedSoundFirstLaser = true;
                                playedSoundMiss = true;
                            }
                            body.StartCoroutine(Damage(currentBody));
                        }
                        else
                        {
                            if (!playedSoundMiss)
                            {
                                Util.PlaySound("Play_UI_insufficient_funds", base.gameObject);
                                playedSoundMiss = true;
                            }

                            // The chance grows only on misses. For example, after three misses an
                            // enemy is rolled at 4 percent, and a hit does not lower it.
                            enemyController.chance += 1;
                        }
                    }
                }
                // The timer resets to zero rather than subtracting the interval, so any time
                // beyond the interval is dropped.
                timer = 0f;
            }
        }

        /// <summary>
        /// Shows a tracer from the holder to the enemy, waits 0.15 s, then spawns an explosion and,
        /// on the server, deals the hit.
        /// </summary>
        public IEnumerator Damage(CharacterBody enemyBody)
        {
            EffectManager.SpawnEffect(VFX.CyberneticEye.laserTracer, new EffectData
            {
                start = body.corePosition,
                origin = enemyBody.corePosition
            }, true);

            yield return new WaitForSeconds(0.15f);

            // The enemy can die or despawn during the wait; then nothing explodes.
            if (!enemyBody)
            {
                yield break;
            }

            EffectManager.SpawnEffect(VFX.CyberneticEye.explosion, new EffectData
            {
                origin = enemyBody.corePosition
            }, true);
            if (NetworkServer.active)
            {
                DamageInfo info = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    crit = body.RollCrit(),
                    damage = body.damage * damage,
                    damageColorIndex = DamageColorIndex.Bleed,
                    damageType = DamageType.Generic,
                    force = Vector3.zero,
                    position = enemyBody.corePosition,
                    procCoefficient = 1f
                };
                var enemyHealth = enemyBody.healthComponent;
                enemyHealth?.TakeDamage(info);
            }
        }

        /// <summary>
        /// Disables and releases the tracker that Start created.
        /// </summary>
        public void OnDestroy()
        {
            losTracker.enabled = false;
            losTracker.Dispose();
            losTracker = null;
        }
    }
}
