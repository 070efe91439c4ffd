/*
 * Keeps two explosion prefabs and a red flash material for use elsewhere.
 */
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace QualaRen.VFX
{

    public static class SelfDestructionDevice
    {

        /// <summary>
        /// These two are the loaded assets themselves, not clones, so editing them would change the
        /// originals everywhere they are used.
        /// </summary>
        public static GameObject explosionVFX = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab").WaitForCompletion();
        public static GameObject volatileBatteryExplosionVFX = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/QuestVolatileBattery/VolatileBatteryExplosion.prefab").WaitForCompletion();

        public static Material deathMat;

        public static void Init()
        {
            deathMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Huntress/matHuntressFlashExpanded.mat").WaitForCompletion());
            // A fully red tint at 150 out of 255 alpha, on a copy of the material.
            deathMat.SetColor("_TintColor", new Color32(186, 0, 0, 150));
        }
    }
}
