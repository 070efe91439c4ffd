// Stand-in for the game (plain stand-in, not the game's code): projectiles, which are placed but
// do not fly, and orbs, which are kept for their travel time.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit, useSpeedOverride;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Places the projectile with its owner, damage, crit, target and speed.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            // The copy is placed and left still: nothing in this stub reads desiredForwardSpeed,
            // lifetime or the target, whereas in the game a fired projectile flies, steers and
            // expires.
            var projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            var controller = projectile.GetComponent<ProjectileController>();
            controller.owner = fireProjectileInfo.owner;
            controller.procChainMask = fireProjectileInfo.procChainMask;
            var damage = projectile.GetComponent<ProjectileDamage>();
            damage.damage = fireProjectileInfo.damage;
            damage.crit = fireProjectileInfo.crit;
            damage.force = fireProjectileInfo.force;
            damage.damageColorIndex = fireProjectileInfo.damageColorIndex;
            var targetComponent = projectile.GetComponent<ProjectileTargetComponent>();
            if (targetComponent && fireProjectileInfo.target)
            {
                targetComponent.target = fireProjectileInfo.target.transform;
            }
            var simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && fireProjectileInfo.useSpeedOverride)
            {
                simple.desiredForwardSpeed = fireProjectileInfo.speedOverride;
            }
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab, owner;
        public ProcChainMask procChainMask;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject impactEffect, childrenProjectilePrefab;
        public float blastRadius, blastProcCoefficient = 1;
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed;
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookRange, lookCone, targetSearchInterval, flierAltitudeTolerance;
        public bool onlySearchIfNoTarget, allowTargetLoss, testLoS, ignoreAir;
    }

    public class MissileController : MonoBehaviour
    {
        public float acceleration, giveupTimer, deathTimer, turbulence, maxSeekDistance;
    }

    public class ProjectileDeployToOwner : MonoBehaviour
    {
    }

    public class ProjectileStickOnImpact : MonoBehaviour
    {
    }

    public class DeathProjectile : MonoBehaviour
    {
        public float baseDuration;
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;

        protected float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0;

        public abstract void Begin();

        public virtual void OnArrival()
        {
        }
    }

    public class MicroMissileOrb : Orb
    {
        public float damageValue, procCoefficient, failChance, speed, scale;
        public bool isCrit;
        public TeamIndex teamIndex;
        public GameObject attacker;

        /// <summary>
        /// A missile travels at a constant 55 m/s.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Begin()
        {
            duration = distanceToTarget / 55f;
        }

        public override void OnArrival()
        {
            if (target && target.healthComponent)
            {
                target.healthComponent.TakeDamage(new DamageInfo { attacker = attacker, damage = damageValue, crit = isCrit, procCoefficient = procCoefficient, position = target.transform.position });
            }
        }
    }

    public class OrbManager : MonoBehaviour
    {
        public static OrbManager instance;
        readonly List<(Orb orb, float arrival)> orbs = new List<(Orb, float)>();

        void Awake() => instance = this;

        /// <summary>
        /// Begins the orb and keeps it for its duration; it arrives when that time is over.
        /// </summary>
        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orbs.Add((orb, Time.time + orb.duration));
            GameHost.Orbs.Add(orb);
        }

        void FixedUpdate()
        {
            foreach (var flying in orbs.Where(flying => flying.arrival <= Time.time + 0.0001f).ToArray())
            {
                orbs.Remove(flying);
                flying.orb.OnArrival();
            }
        }
    }
}
