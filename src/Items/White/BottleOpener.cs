/*
 * Registers a white item that spawns barrels around the user one after another whenever the server
 * activates any equipment. The equipment handler checks the body, its inventory, the team item
 * count, the director and the equipment definition in turn, and stops at the first one that is
 * missing. It then passes the equipment's base cooldown and the stack to a coroutine that runs on
 * the equipment slot. The coroutine places each barrel through the director near the slot's
 * current position and plays an effect at every barrel that actually spawned.
 */
using System.Collections;
using BepInEx.Configuration;
using QualaRen.VFX;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.Items.White
{
    public class BottleOpener : ItemBase<BottleOpener>
    {
        /// <summary>
        /// Loaded synchronously once, when the class is first used, and reused by every barrel
        /// spawn request.
        /// </summary>
        public static SpawnCard barrelSpawnCard =
            Addressables.LoadAssetAsync<SpawnCard>("RoR2/Base/Barrel1/iscBarrel1.asset").WaitForCompletion();
        public override string ItemName => "Bottle Opener";

        public override string ConfigName => "Bottle Opener";

        public override string ItemLangTokenName => "BOTTLE_OPENER";

        public override string ItemPickupDesc => "Activating your equipment also summons barrels.";

        public override string ItemFullDescription =>
            "Activating your Equipment also summons <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> <style=cIsUtility>barrel</style> per <style=cIsUtility>20s</style> of your <style=cIsUtility>base equipment cooldown</style>.";

        public override string ItemLore => "";
        public override ItemTier Tier => ItemTier.Tier1;
        public override GameObject ItemModel => null;
        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true;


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
            EquipmentSlot.onServerEquipmentActivated += EquipmentSlot_onServerEquipmentActivated;
        }

        private void EquipmentSlot_onServerEquipmentActivated(EquipmentSlot slot, EquipmentIndex index)
        {
            var body = slot.characterBody;
            if (!body)
            {
                return;
            }

            var inventory = body.inventory;
            if (!inventory)
            {
                return;
            }

            // The stack is the total count held across the whole player team, not only by the
            // activating body, so a teammate's copies also add barrels.
            var stack = Util.GetItemCountForTeam(TeamIndex.Player, instance.ItemDef.itemIndex, true, true);
            if (stack <= 0)
            {
                return;
            }

            var directorCore = DirectorCore.instance;
            if (!directorCore)
            {
                return;
            }

            var equipment = EquipmentCatalog.GetEquipmentDef(index);
            if (!equipment)
            {
                return;
            }

            // This is the definition's base cooldown, not the slot's current one, so cooldown
            // reduction does not lower the barrel count.
            var cooldown = equipment.cooldown;

            // The coroutine runs on the slot's object, so its lifetime is tied to that object.
            slot.StartCoroutine(SpawnBarrels(directorCore, stack, cooldown, slot));
        }

        public IEnumerator SpawnBarrels(DirectorCore directorCore, int stack, float cooldown, EquipmentSlot slot)
        {
            // This is a float, and the loop runs while i is below it, so a fraction rounds up: a
            // 45 s cooldown with 2 stacks gives 2.25 × 2 = 4.5, and i runs from 0 to 4, which
            // makes five barrels. A zero cooldown spawns none.
            var barrels = (cooldown / 20) * stack;

            for (int i = 0; i < barrels; i++)
            {
                // Each barrel waits 0.125 s first, so five barrels take 0.625 s in total.
                yield return new WaitForSeconds(0.125f);
                // The range widens by 2 m per stack, so stack 3 gives 7 to 31 m. The position is
                // reread on every iteration, so barrels follow a moving user.
                var directorPlacementRule = new DirectorPlacementRule
                {
                    maxDistance = 25 + 2 * stack,
                    minDistance = 7,
                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                    position = slot.transform.position,
                    preventOverhead = false,
                };
                // Placement can fail and return null, and then no effect plays. A failed attempt
                // still counts toward the total.
                var obj = directorCore.TrySpawnObject(new DirectorSpawnRequest(barrelSpawnCard, directorPlacementRule,
                                                                               Run.instance.treasureRng));
                if (obj)
                    EffectManager.SpawnEffect(QualaRen.VFX.BottleOpener.prefab, new EffectData
                    {
                        origin = obj.transform.position,
                        scale = 1.5f,
                    }, true);
            }

            yield return null;
        }
    }
}
