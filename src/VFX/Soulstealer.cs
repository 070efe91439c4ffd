/*
 * Builds the Soulstealer projectile ghost by cloning an existing blaster ghost and recolouring it
 * piece by piece. It walks the clone's child hierarchy by name: the light, the trail under
 * Rotator, the core sphere under Scaler, and the particle systems under Particles. Most copied
 * materials get the same bundle ramp texture, and one flash material is shared by three particle
 * renderers. The ramp comes from Main.assetBundle, so the bundle must be loaded before Init runs.
 */
using RoR2;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using R2API;

namespace QualaRen.VFX
{
    public static class Soulstealer
    {

        public static GameObject prefab;

        public static void Init()
        {

            // The clone is stored in prefab and is not registered here.
            prefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterBigGhost.prefab").WaitForCompletion(), "Soulstealer Ghost", false);

            Texture2D tex = Main.assetBundle.LoadAsset<Texture2D>("texRampSoulstealer.png");

            Transform master = prefab.transform;

            // Each Find uses an exact child name; if a name is absent, Find returns null and the
            // next call throws.
            Light light = master.Find("Point Light").GetComponent<Light>();

            light.color = new Color32(18, 255, 213, 255);

            Transform rotator = master.Find("Rotator");

            Transform trail = rotator.Find("Trail");
            TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();
            Material trailMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorMegaBlasterTrail.mat").WaitForCompletion());
            // The trail uses a copied material, so the original trail keeps its colour.
            trailMat.SetColor("_TintColor", new Color32(165, 236, 206, 255));
            trailRenderer.material = trailMat;

            Transform scaler = rotator.Find("Scaler");

            Transform sphere = scaler.Find("Sphere");
            MeshRenderer sphereRenderer = sphere.GetComponent<MeshRenderer>();
            Material coreMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorBlasterSphere.mat").WaitForCompletion());
            // Colour parts above 1, such as the green of about 8.14, push the core well past
            // normal brightness.
            coreMat.SetColor("_Color", new Color(0.5761207f, 8.142507f, 0.5761207f, 1.0f));
            Material coreTransparentMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorBlasterSphereOverlay1.mat").WaitForCompletion());
            coreTransparentMat.SetTexture("_RemapTex", tex);
            // Slots 0 and 1 are replaced in a copied array that is then assigned back, so the
            // sphere renderer must have at least two materials.
            Material[] sphereMats = sphereRenderer.materials;
            sphereMats[0] = coreMat;
            sphereMats[1] = coreTransparentMat;
            sphereRenderer.materials = sphereMats;

            Transform particles = scaler.Find("Particles");

            Transform brightFlash = particles.Find("BrightFlash");
            ParticleSystem brightFlashParticleSystem = brightFlash.GetComponent<ParticleSystem>();
            // The main module writes straight through to the particle system, so it needs no
            // assigning back.
            ParticleSystem.MainModule brightFlashMain = brightFlashParticleSystem.main;
            // The gradient is a struct copy, so it is assigned back to startColor for the new
            // colour to take effect.
            ParticleSystem.MinMaxGradient grad = brightFlashMain.startColor;
            grad.color = Color.white;
            brightFlashMain.startColor = grad;
            ParticleSystemRenderer brightFlashRenderer = brightFlash.GetComponent<ParticleSystemRenderer>();
            // This one material copy is reused by the Fire and Sparks, Misc renderers further
            // down.
            Material brightFlashMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorBlasterCore.mat").WaitForCompletion());
            brightFlashMat.SetTexture("_RemapTex", tex);
            brightFlashRenderer.material = brightFlashMat;

            Transform softGlow = particles.Find("SoftGlow");
            ParticleSystem softGlowParticleSystem = softGlow.GetComponent<ParticleSystem>();
            // Like the main module, this module writes through to the particle system when
            // col.color is set.
            ParticleSystem.ColorOverLifetimeModule col = softGlowParticleSystem.colorOverLifetime;
            Gradient softGlowGradient = new Gradient();
            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
            // Keys are given in reverse order: alpha goes from 1 at birth to 0.85 at death. The
            // color goes from the first key at birth to the second at death.
            alphaKeys[0].time = 1.0f;
            alphaKeys[0].alpha = 0.85f;
            alphaKeys[1].time = 0.0f;
            alphaKeys[1].alpha = 1f;
            GradientColorKey[] colorKeys = new GradientColorKey[2];
            colorKeys[0].color = new Color32(57, 255, 157, 255);
            // colorKeys[0].time is left at its default of 0; with linear blending, alpha at half
            // life is (1 + 0.85) / 2 = 0.925.
            colorKeys[1].color = new Color32(0, 142, 119, 255);
            colorKeys[1].time = 1.0f;
            softGlowGradient.alphaKeys = alphaKeys;
            softGlowGradient.colorKeys = colorKeys;
            col.color = softGlowGradient;


            // Fire keeps its own particle settings and only takes the shared flash material.
            Transform fire = particles.Find("Fire");
            ParticleSystemRenderer fireRenderer = fire.GetComponent<ParticleSystemRenderer>();
            fireRenderer.material = brightFlashMat;

            Transform baseP = particles.Find("Base");
            ParticleSystemRenderer baseRenderer = baseP.GetComponent<ParticleSystemRenderer>();
            // Base and Base (1) each get their own material copy with the ramp texture applied.
            Material baseMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorLightning.mat").WaitForCompletion());
            baseMat.SetTexture("_RemapTex", tex);
            baseRenderer.material = baseMat;

            Transform ball = particles.Find("Base (1)");
            ParticleSystemRenderer ballRenderer = ball.GetComponent<ParticleSystemRenderer>();
            Material ballMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorMuzzleflash1.mat").WaitForCompletion());
            ballMat.SetTexture("_RemapTex", tex);
            ballRenderer.material = ballMat;

            Transform sparkles = particles.Find("Sparks, Misc");
            ParticleSystemRenderer sparklesRenderer = sparkles.GetComponent<ParticleSystemRenderer>();
            sparklesRenderer.material = brightFlashMat;
        }
    }
}
