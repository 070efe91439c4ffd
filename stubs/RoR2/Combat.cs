// Stand-in for the game (plain stand-in, not the game's code): damage, attacks and searches
// over body positions in open space, global events, effects, sounds and rolls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    [Flags]
    public enum DamageType
    {
        Generic = 0,
        Stun1s = 1,
        Silent = 2
    }

    public enum DamageColorIndex
    {
        Default,
        Bleed,
        Item
    }

    public enum AttackerFiltering
    {
        NeverHitSelf
    }

    /// <summary>
    /// Mods may use their own values beyond the game's.
    /// </summary>
    public enum ProcType
    {
    }

    public struct ProcChainMask
    {
        ulong mask;

        public bool HasProc(ProcType procType) => (mask & (1ul << (int)procType)) != 0;

        public void AddProc(ProcType procType) => mask |= 1ul << (int)procType;
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public bool crit;
        public float damage;
        public float procCoefficient = 1;
        public Vector3 position, force;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody attackerBody, victimBody;
        public float damageDealt, combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            victimBody = victim ? victim.body : null;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        public static event Action<Interactor, IInteractable, GameObject> OnInteractionsGlobal;
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        void Awake() => instance = this;

        /// <summary>
        /// Only the event is raised here; the game's OnCharacterDeath also runs its own on-kill
        /// item effects.
        /// </summary>
        public void OnCharacterDeath(DamageReport damageReport) => onCharacterDeathGlobal?.Invoke(damageReport);

        internal static void ServerDamageDealt(DamageReport damageReport) => onServerDamageDealt?.Invoke(damageReport);

        internal static void Interaction(Interactor interactor, IInteractable interactable, GameObject interactableObject) => OnInteractionsGlobal?.Invoke(interactor, interactable, interactableObject);
    }

    public class BlastAttack
    {
        public GameObject attacker, inflictor;
        public AttackerFiltering attackerFiltering;
        public float baseDamage, baseForce, procCoefficient = 1, radius;
        public Vector3 bonusForce, position;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public ProcChainMask procChainMask;
        public TeamIndex teamIndex;

        public enum FalloffModel
        {
            None
        }

        /// <summary>
        /// Hits every body of another team within the radius.
        /// </summary>
        public void Fire()
        {
            // Distance is measured to each hurt box's position rather than its collider, and
            // baseForce, bonusForce and falloffModel are ignored in this stub; the game's Fire
            // also returns a result of the hits.
            foreach (var hurtBox in HurtBox.Targets().Where(hurtBox => Vector3.Distance(hurtBox.transform.position, position) <= radius))
            {
                var victim = hurtBox.healthComponent;
                if (!(attackerFiltering == AttackerFiltering.NeverHitSelf && victim.gameObject == attacker) && TeamComponent.GetObjectTeam(victim.gameObject) != teamIndex)
                {
                    victim.TakeDamage(new DamageInfo { attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex, position = hurtBox.transform.position, procChainMask = procChainMask });
                }
            }
        }
    }

    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float damage, pushAwayForce, procCoefficient = 1;
        public Vector3 forceVector;
        public AttackerFiltering attackerFiltering;
        public DamageType damageType;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();

        /// <summary>
        /// Hits each body of another team whose hurt box lies inside a hit box, an oriented box
        /// from the hit box transform's position, rotation and scale; a body is hit once per attack.
        /// </summary>
        public bool Fire(List<HurtBox> hitResults)
        {
            bool hit = false;
            foreach (var hitBox in hitBoxGroup ? hitBoxGroup.hitBoxes : new HitBox[0])
            {
                foreach (var hurtBox in HurtBox.Targets())
                {
                    var victim = hurtBox.healthComponent;
                    var local = Quaternion.Inverse(hitBox.transform.rotation) * (hurtBox.transform.position - hitBox.transform.position);
                    var half = hitBox.transform.localScale * 0.5f;
                    if (ignoredHealthComponents.Contains(victim) || attackerFiltering == AttackerFiltering.NeverHitSelf && victim.gameObject == attacker
                        || TeamComponent.GetObjectTeam(victim.gameObject) == teamIndex || Mathf.Abs(local.x) > half.x || Mathf.Abs(local.y) > half.y || Mathf.Abs(local.z) > half.z)
                    {
                        continue;
                    }
                    ignoredHealthComponents.Add(victim);
                    hitResults.Add(hurtBox);
                    hit = true;
                    victim.TakeDamage(new DamageInfo { attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient, damageType = damageType, force = forceVector, position = hurtBox.transform.position });
                }
            }
            return hit;
        }
    }

    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => new LayerMask { value = 1 << intVal };

        public static LayerIndex defaultLayer => new LayerIndex { intVal = 0 };
        public static LayerIndex entityPrecise => new LayerIndex { intVal = 10 };
    }

    public class SphereSearch
    {
        public float radius;
        public Vector3 origin;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        List<HurtBox> candidates = new List<HurtBox>();

        /// <summary>
        /// queryTriggerInteraction is ignored here and distance is taken to the hurt box's
        /// position, whereas the game overlaps colliders.
        /// </summary>
        public void RefreshCandidates() => candidates = HurtBox.instances.Where(hurtBox => hurtBox.enabled && (mask.value & 1 << hurtBox.gameObject.layer) != 0
            && Vector3.Distance(hurtBox.transform.position, origin) <= radius).ToList();

        public void FilterCandidatesByDistinctHurtBoxEntities() => candidates = candidates.GroupBy(hurtBox => hurtBox.healthComponent).Select(group => group.First()).ToList();

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }

    /// <summary>
    /// The world has no walls: every body is in line of sight.
    /// </summary>
    public class CharacterLosTracker : IDisposable
    {
        public bool enabled;
        public Vector3 origin;

        public void Step()
        {
        }

        public bool CheckBodyHasLos(CharacterBody characterBody) => enabled && characterBody;

        public void Dispose()
        {
        }
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1;
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public string soundName;
        public EffectData effectData;
    }

    public class AnimateShaderAlpha : MonoBehaviour
    {
        public float timeMax = 1;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Spawns an effect of the effect catalog at its origin; any other prefab logs an error
        /// and spawns nothing.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || !GameContent.IsEffect(effectPrefab))
            {
                EngineHost.LogError("EffectManager.SpawnEffect: not an effect: " + (effectPrefab ? effectPrefab.name : "null"));
                return;
            }
            // transmit is ignored in this stub; nothing is sent to clients as the game does on the
            // server.
            var effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData;
                if (component.applyScale)
                {
                    effect.transform.localScale = Vector3.one * effectData.scale;
                }
            }
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
    }

    public static class Util
    {
        /// <summary>
        /// There is no sound: the sound's name is recorded.
        /// </summary>
        public static void PlaySound(string soundString, GameObject gameObject) => GameHost.Sounds.Add(soundString);

        public static int GetItemCountForTeam(TeamIndex teamIndex, ItemIndex itemIndex, bool requiresAlive, bool requiresConnected) =>
            CharacterMaster.instances.Where(master => master.teamIndex == teamIndex && (!requiresAlive || master.body && master.body.healthComponent.alive)).Sum(master => master.inventory.GetItemCount(itemIndex));

        /// <summary>
        /// There is no check for a zero vector here; the game's version returns the identity
        /// rotation for one.
        /// </summary>
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => Quaternion.LookRotation(forward);

        /// <summary>
        /// The master is ignored in this stub, so its luck never changes the roll as in the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance);

        /// <summary>
        /// A real random roll; 100 or more always hits, 0 or less never.
        /// </summary>
        public static bool CheckRoll(float percentChance) => percentChance >= 100 || percentChance > 0 && UnityEngine.Random.value * 100 < percentChance;

        /// <summary>
        /// This machine is the server, so it has authority over every object.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject;
    }

    public static class MissileUtils
    {
        /// <summary>
        /// addMissileProc is ignored here, so the proc chain passes on unchanged, and the missile
        /// always starts pointing straight up.
        /// </summary>
        public static void FireMissile(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, bool addMissileProc) =>
            Projectile.ProjectileManager.instance.FireProjectile(new Projectile.FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = position,
                rotation = Quaternion.LookRotation(Vector3.up),
                procChainMask = procChainMask,
                target = victim,
                owner = attackerBody.gameObject,
                damage = missileDamage,
                crit = isCrit,
                damageColorIndex = damageColorIndex
            });
    }
}
