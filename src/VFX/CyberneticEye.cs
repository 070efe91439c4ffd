/*
 * Sets up three visuals: a translucent blue flash material, a wide beam tracer cloned from a beam
 * prefab, and an explosion cloned unchanged. The tracer and explosion are registered as effects;
 * the material is only stored for use elsewhere.
 */
using System;
using UnityEngine.AddressableAssets;
using R2API;
using RoR2;
using UnityEngine;

namespace QualaRen.VFX
{
    public static class CyberneticEye
    {
        public static Material tryProcMat;

        public static GameObject laserTracer;

        public static GameObject explosion;

        public static void Init()
        {
            tryProcMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Huntress/matHuntressFlashExpanded.mat").WaitForCompletion());
            // An alpha of 110 out of 255 leaves the flash about 43% opaque.
            tryProcMat.SetColor("_TintColor", new Color32(61, 135, 255, 110));

            laserTracer = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorBeamTracer.prefab").WaitForCompletion(), "Cybernetic Eye Tracer", false);
            // Hides the first two children so only the root's line renderer shows.
            laserTracer.transform.GetChild(0).gameObject.SetActive(false);
            laserTracer.transform.GetChild(1).gameObject.SetActive(false);

            LineRenderer lineRenderer = laserTracer.GetComponent<LineRenderer>();

            // At 0.66 this tracer is over four times as wide as the 0.15 one built in BoxOfLight.
            lineRenderer.widthMultiplier = 0.66f;
            lineRenderer.numCapVertices = 10;

            Material LTMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorBeamTrail.mat").WaitForCompletion());
            LTMat.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture2D>("RoR2/Base/Common/ColorRamps/texRampLunarWardDecal.png").WaitForCompletion());
            LTMat.SetFloat("_AlphaBias", 0.63217311f);
            // Repeats the cloud texture ten times along the beam and once across it.
            LTMat.SetTextureScale("_Cloud1Tex", new Vector2(10, 1));

            lineRenderer.material = LTMat;

            AnimateShaderAlpha anim = laserTracer.GetComponent<AnimateShaderAlpha>();

            // The tracer fades over one second.
            anim.timeMax = 1f;

            ContentAddition.AddEffect(laserTracer);

            //explosion

            explosion = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombExplosion.prefab").WaitForCompletion(), "Cybernetic Eye Explosion VFX", false);

            ContentAddition.AddEffect(explosion);

        }
    }
}
