/*
 * Registers a white item whose content is a tuned firework projectile and two buffs, all set up
 * once in Hooks. The projectile is a network-registered clone of the standard firework with slower
 * acceleration, no turbulence, a long seek range and 30 s timers. One buff is a visible stacking
 * counter and the other is a hidden single flag. On the server, every inventory change resizes a
 * PartyInvitationController on the body to the holder's current stack.
 */
using BepInEx.Configuration;
using QualaRen.VFX;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace QualaRen.Items.White
{
    public class PartyInvitation : ItemBase<PartyInvitation>
    {
        public static GameObject fireworksPrefab;
        public static BuffDef counter;
        public static BuffDef counted;

        public override string ItemName => "Party Invitation";

        public override string ConfigName => "Party Invitation";

        public override string ItemLangTokenName => "PARTY_INVITATION";

        public override string ItemPickupDesc => "Invite 10 friends for a party. The party starts when everyone is invited.";

        public override string ItemFullDescription =>
            "Each enemy within <style=cIsDamage>20m</style> accepts <style=cIsDamage>1 invitation</style>. Upon reaching <style=cIsDamage>10 invitations</style>, fire <style=cIsDamage>10</style> <style=cStack>(+10 per stack)</style> fireworks for <style=cIsDamage>350%</style> base damage each. Recharges every <style=cIsUtility>10</style> seconds.";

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
            
            // Cloning keeps these changes off the stock firework prefab.
            fireworksPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Firework/FireworkProjectile.prefab").WaitForCompletion(), "Party Invitation Firework");
            var missileController = fireworksPrefab.GetComponent<MissileController>();
            missileController.acceleration = 3;
            missileController.giveupTimer = 30f;
            missileController.deathTimer = 30f;
            // With zero turbulence, no random wobble is added to the rocket's steering.
            missileController.turbulence = 0;
            // The seek range is 1000 × 10 = 10 000 units.
            missileController.maxSeekDistance = 1000f * 10f;
            // Registering the clone as a network prefab lets the server spawn it for all clients.
            PrefabAPI.RegisterNetworkPrefab(fireworksPrefab);

            counter = ScriptableObject.CreateInstance<BuffDef>();
            counter.isDebuff = false;
            counter.isCooldown = false;
            // Stacking lets this buff hold a count on the body that carries it.
            counter.canStack = true;
            counter.buffColor = new Color32(216, 95, 38, 255);
            counter.iconSprite =
                Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/Base/LunarSkillReplacements/bdLunarDetonationCharge.asset").WaitForCompletion().iconSprite;
            counter.name = "Party Invitation Enemy Counter";
            ContentAddition.AddBuffDef(counter);

            counted = ScriptableObject.CreateInstance<BuffDef>();
            // Hidden and non-stacking, so it acts only as a present-or-absent mark and never
            // appears among the visible buffs.
            counted.isHidden = true;
            counted.isDebuff = false;
            counted.isCooldown = false;
            counted.canStack = false;
            counted.name = "Party Invitation Enemy Counted";
            ContentAddition.AddBuffDef(counted);
            
            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
        }

        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody characterBody)
        {
            if (NetworkServer.active)
            {
                // Runs only on the server. AddItemBehavior adds or updates the controller while
                // the count is positive and removes it at zero.
                characterBody.AddItemBehavior<PartyInvitationController>(characterBody.inventory.GetItemCount(instance.ItemDef));
            }
        }
    }
}
