/*
 * Implements a green item with two effects, both driven by the player team's total stack count.
 * When a boss or champion body starts, a coroutine on that body spawns one free chest per stack
 * nearby, 0.25 s apart. Each free chest is a clone of the small chest with no cost and a
 * retextured material. When any body with an inventory uses an interactable whose tokens mention a
 * chest, a barrel is spawned near that body shortly after. Both paths recount the team's items,
 * need a DirectorCore, and place objects through it with the run's treasure RNG.
 */
using BepInEx.Configuration;
using QualaRen;
using R2API;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections;

namespace QualaRen.Items.Green
{
    public class Preparations : ItemBase<Preparations>
    {
        public static GameObject freeChest;
        public static RoR2.InteractableSpawnCard freeChestSpawnCard;
        /// <summary>
        /// Loaded synchronously once, when the class is first used.
        /// </summary>
        public static RoR2.SpawnCard barrelSpawnCard = Addressables.LoadAssetAsync<RoR2.SpawnCard>("RoR2/Base/Barrel1/iscBarrel1.asset").WaitForCompletion();
        /// <summary>
        /// Refreshed when a boss or champion body starts and when a chest is used, so both checks
        /// read the current team count.
        /// </summary>
        public static int playerItemCount;

        public override string ItemName => "Preparations";
        public override string ConfigName => "Preparations";
        public override string ItemLangTokenName => "PREPARATIONS";
        public override string ItemPickupDesc => "Each boss spawns with a reward near it. Opening chests summons a barrel.";
        public override string ItemFullDescription => "Each boss spawns with <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> <style=cIsUtility>free chest</style> near it. Opening a <style=cIsUtility>chest</style> also summons a <style=cIsUtility>barrel</style>.";
        public override string ItemLore => "";
        public override ItemTier Tier => ItemTier.Tier2;
        public override GameObject ItemModel => null;
        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true; // I just didn't want to have to figure out how to make the AI work properly.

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
            // Cloned so the base chest prefab keeps its cost and look; the clone is then made free
            // and given its own tokens.
            freeChest = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Chest1/Chest1.prefab").WaitForCompletion(), "Preparations Free Chest");

            PurchaseInteraction pi = freeChest.GetComponent<PurchaseInteraction>();
            pi.costType = RoR2.CostTypeIndex.None;
            pi.cost = 0;
            pi.displayNameToken = "PREPARATIONS_FREE_CHEST_NAME";
            pi.contextToken = "PREPARATIONS_FREE_CHEST_CONTEXT";

            GenericDisplayNameProvider gdnp = freeChest.GetComponent<GenericDisplayNameProvider>();
            gdnp.displayToken = "PREPARATIONS_FREE_CHEST_NAME";

            SkinnedMeshRenderer chestRenderer = freeChest.transform.Find("mdlChest1").Find("Cube.001").GetComponent<SkinnedMeshRenderer>();
            // The material is instantiated so the new texture applies only to the free chest, not
            // to every chest sharing the base material.
            Material chestMaterial = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Chest1/matChest1.mat").WaitForCompletion());
            chestMaterial.SetTexture("_MainTex", Addressables.LoadAssetAsync<Texture2D>("RoR2/Base/Common/TrimSheets/texTrimSheetMetalDiffuse.png").WaitForCompletion());
            chestRenderer.material = chestMaterial;

            // Registered as a network prefab so the spawn card, which sends over the network, can
            // spawn it on clients.
            PrefabAPI.RegisterNetworkPrefab(freeChest);

            freeChestSpawnCard = ScriptableObject.CreateInstance<RoR2.InteractableSpawnCard>();
            freeChestSpawnCard.prefab = freeChest;
            freeChestSpawnCard.sendOverNetwork = true;
            freeChestSpawnCard.hullSize = RoR2.HullClassification.Human;
            freeChestSpawnCard.nodeGraphType = MapNodeGroup.GraphType.Ground;
            freeChestSpawnCard.requiredFlags = RoR2.Navigation.NodeFlags.None;
            // Places on ground nodes for human-sized hulls and avoids nodes flagged against chest
            // spawns.
            freeChestSpawnCard.forbiddenFlags = RoR2.Navigation.NodeFlags.NoChestSpawn;
            freeChestSpawnCard.directorCreditCost = 0;
            freeChestSpawnCard.occupyPosition = true;
            freeChestSpawnCard.eliteRules = SpawnCard.EliteRules.Default;
            freeChestSpawnCard.orientToFloor = true;
            freeChestSpawnCard.slightlyRandomizeOrientation = true;
            freeChestSpawnCard.skipSpawnWhenSacrificeArtifactEnabled = false;
            freeChestSpawnCard.weightScalarWhenSacrificeArtifactEnabled = 1;
            freeChestSpawnCard.maxSpawnsPerStage = -1;

            LanguageAPI.Add("PREPARATIONS_FREE_CHEST_NAME", "Free chest");
            LanguageAPI.Add("PREPARATIONS_FREE_CHEST_CONTEXT", "Open free chest");

            //Hooks
            GlobalEventManager.OnInteractionsGlobal += GlobalEventManager_OnInteractionsGlobal;
            CharacterBody.onBodyStartGlobal += CharacterBody_onBodyStartGlobal;
        }

        private void CharacterBody_onBodyStartGlobal(CharacterBody body)
        {
            // Only bosses and champions get chests; every other body leaves before any counting.
            if (!body.isBoss && !body.isChampion)
            {
                return;
            }

            PreparationsController controller = body.GetComponent<PreparationsController>() ? body.GetComponent<PreparationsController>() : body.gameObject.AddComponent<PreparationsController>();
            // Recounted here so the number of chests reflects the team when the boss appears.
            playerItemCount = Util.GetItemCountForTeam(TeamIndex.Player, instance.ItemDef.itemIndex, true, true);
            if (playerItemCount <= 0)
            {
                return;
            }
            DirectorCore directorCore = DirectorCore.instance;
            if (!directorCore)
            {
                return;
            }
            if (!controller.hasSpawned)
            {
                controller.hasSpawned = true;
            }

            // The coroutine runs on the boss body, so if the boss is destroyed before it finishes,
            // the remaining chests are not spawned.
            body.StartCoroutine(SpawnChests(directorCore, playerItemCount, body));
        }

        public IEnumerator SpawnChests(DirectorCore directorCore, int stack, CharacterBody body)
        {
            for (int i = 0; i < stack; i++)
            {
                yield return new WaitForSeconds(0.25f);

                // The outer radius grows with stacks: 3 stacks give a ring from 7 to 31 m around
                // the boss.
                DirectorPlacementRule directorPlacementRule = new DirectorPlacementRule()
                {
                    maxDistance = 25f + 2f * stack,
                    minDistance = 7f,
                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                    position = body.transform.position,
                    preventOverhead = false
                };

                // A failed placement returns null; that chest is skipped without a retry and no
                // effect plays.
                GameObject obj = directorCore.TrySpawnObject(new DirectorSpawnRequest(freeChestSpawnCard, directorPlacementRule, Run.instance.treasureRng));
                if (obj)
                    EffectManager.SpawnEffect(QualaRen.VFX.Preparations.prefab, new EffectData
                    {
                        origin = obj.transform.position,
                        scale = 3
                    }, true);
            }
            yield return null;
        }

        private void GlobalEventManager_OnInteractionsGlobal(Interactor interactor, IInteractable interactable, GameObject interactableObject)
        {
            CharacterBody body = interactor.GetComponent<CharacterBody>();
            if (!body)
            {
                return;
            }
            Inventory inventory = body.inventory;
            if (!inventory)
            {
                return;
            }
            playerItemCount = Util.GetItemCountForTeam(TeamIndex.Player, instance.ItemDef.itemIndex, true, true);
            if (playerItemCount <= 0)
            {
                return;
            }
            // Checked after the item count, so interactions while no player holds the item return
            // before the chest test.
            if (!IsChest(interactableObject))
            {
                return;
            }

            DirectorCore directorCore = DirectorCore.instance;
            if (!directorCore)
            {
                return;
            }

            // Started on the interacting body; that body's position after the short wait sets
            // where the barrel goes.
            body.StartCoroutine(SpawnBarrel(directorCore, body));
        }

        public IEnumerator SpawnBarrel(DirectorCore directorCore, CharacterBody body)
        {
            yield return new WaitForSeconds(0.125f);

            // A fixed 7 to 25 m ring around the interactor gives one barrel per chest opened,
            // whatever the stack count.
            DirectorPlacementRule directorPlacementRule = new DirectorPlacementRule()
            {
                maxDistance = 25f,
                minDistance = 7f,
                placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                position = body.transform.position,
                preventOverhead = false
            };

            GameObject obj = directorCore.TrySpawnObject(new DirectorSpawnRequest(barrelSpawnCard, directorPlacementRule, Run.instance.treasureRng));
            if (obj)
                EffectManager.SpawnEffect(QualaRen.VFX.BottleOpener.prefab, new EffectData
                {
                    origin = obj.transform.position,
                    scale = 1.5f
                }, true);
            
            yield return null;
        }

        private bool IsChest(GameObject chest)
        {
            bool isChest = false;
            PurchaseInteraction pi = chest.GetComponent<PurchaseInteraction>();
            if (pi)
            {
                // Case-insensitive substring match on either token, and objects without a
                // PurchaseInteraction count as not a chest. The free chest's tokens contain
                // "chest", so opening one also summons a barrel.
                isChest = pi.displayNameToken.ToLower().Contains("chest") || pi.contextToken.ToLower().Contains("chest");
            }
            return isChest;
        }
    }
}
