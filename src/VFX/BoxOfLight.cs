/*
 * Builds a thin beam tracer from a clone of a beam prefab: two child objects are hidden, the line
 * is narrowed and capped, its material copy gets a white alpha ramp, and the fade lasts 0.4
 * seconds. The result is registered as an effect.
 */
using System;
using UnityEngine.AddressableAssets;
using R2API;
using UnityEngine;
using RoR2;

namespace QualaRen.VFX
{
    public static class BoxOfLight
    {
        public static GameObject laserTracer;

        public static void Init()
        {
            laserTracer = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorBeamTracer.prefab").WaitForCompletion(), "Cybernetic Eye Tracer", false);
            // Hides the first two children so only the root's line renderer is drawn.
            laserTracer.transform.GetChild(0).gameObject.SetActive(false);
            laserTracer.transform.GetChild(1).gameObject.SetActive(false);

            LineRenderer lineRenderer = laserTracer.GetComponent<LineRenderer>();

            lineRenderer.widthMultiplier = 0.15f;
            // Ten cap vertices round off the line ends.
            lineRenderer.numCapVertices = 10;

            // Instantiate makes a material copy, so the shared beam material is not altered.
            Material LTMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorBeamTrail.mat").WaitForCompletion());
            LTMat.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture2D>("RoR2/Base/Common/ColorRamps/texRampWhiteAlphaOnly.png").WaitForCompletion());

            lineRenderer.material = LTMat;

            AnimateShaderAlpha anim = laserTracer.GetComponent<AnimateShaderAlpha>();

            anim.timeMax = 0.4f;

            ContentAddition.AddEffect(laserTracer);
        }
    }
}
