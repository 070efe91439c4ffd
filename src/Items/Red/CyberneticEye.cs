/*
 * Registers a legendary item whose per-holder behaviour lives in CyberneticEyeController. Every
 * body not on the player team gets a CyberneticEyeEnemyController, which carries that enemy's own
 * hit chance.
 */
using UnityEngine;
using RoR2;
using R2API;
using BepInEx.Configuration;
using static UnityEngine.ParticleSystem;
using System.Runtime.CompilerServices;
using RoR2.Orbs;
using static RoR2.CharacterModel;
using UnityEngine.Networking;

namespace QualaRen.Items.Red
{
    public class CyberneticEye : ItemBase<CyberneticEye>
    {
        public override string ItemName => "Cybernetic Eye";

        public override string ConfigName => "Cybernetic Eye";

        public override string ItemLangTokenName => "CYBERNETIC_EYE";

        public override string ItemPickupDesc => "Chance to fire a laser at enemies in your line of sight.";

        public override string ItemFullDescription => "<style=cIsDamage>1%</style> chance every <style=cIsDamage>5</style> <style=cStack>(-50% per stack)</style> seconds to fire a <style=cIsDamage>laser</style> at every enemy in your line of sight for <style=cIsDamage>5000%</style> base damage. <style=cStack>(chance increases with each unsuccessful attempt)";

        public override string ItemLore => "";

        public override ItemTier Tier => ItemTier.Tier3;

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
            // Body start tags possible targets, and inventory changes keep the holder's behaviour
            // in step with its stack count.
            CharacterBody.onBodyStartGlobal += CharacterBody_onBodyStartGlobal;
            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
        }

        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody body)
        {
            // The behaviour's stack is set to the current item count, so picking up or dropping
            // copies changes its firing interval. A count of 0 removes the behaviour.
            body.AddItemBehavior<CyberneticEyeController>(body.inventory.GetItemCount(instance.ItemDef));
        }

        private void CharacterBody_onBodyStartGlobal(CharacterBody body)
        {
            // Bodies without a team component, and all player-team bodies, are never tagged, so
            // the laser ignores them.
            if (body.teamComponent && body.teamComponent.teamIndex != TeamIndex.Player)
            {
                // This check adds at most one controller per body, so an enemy's accumulated
                // chance is never split across duplicates.
                if (body.gameObject.GetComponent<CyberneticEyeEnemyController>() == null) body.gameObject.AddComponent<CyberneticEyeEnemyController>();
            }
        }
    }
}
