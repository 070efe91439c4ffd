/*
 * Prepares a pale yellow flash material and a stationary sphere cloned from a gravity-sphere
 * projectile. The sphere keeps its look but neither moves nor pulls, lasts two seconds, and is
 * registered for network spawning.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.VFX
{
    public static class DropOfSun
    {
        public static Material explosionMat;

        public static GameObject gravSphere;

        public static void Init()
        {
            explosionMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Huntress/matHuntressFlashExpanded.mat").WaitForCompletion());
            explosionMat.SetColor("_TintColor", new Color32(255, 232, 132, 110));

            gravSphere = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Grandparent/GrandparentGravSphere.prefab").WaitForCompletion(), "Drop of Sun VFX");
            ProjectileSimple ps = gravSphere.GetComponent<ProjectileSimple>();
            // Zero forward speed keeps the sphere where it spawns.
            ps.desiredForwardSpeed = 0;
            ps.lifetime = 2f;
            // Removing RadialForce stops the clone from pulling nearby bodies.
            UnityEngine.Object.Destroy(gravSphere.GetComponent<RadialForce>());
            PrefabAPI.RegisterNetworkPrefab(gravSphere);
        }
    }
}
