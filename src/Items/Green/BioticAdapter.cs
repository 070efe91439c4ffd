/*
 * Implements a green item that converts healing into bursts of movement speed. Server heals on a
 * body holding the item are multiplied by its stack count and banked in a component on that body.
 * Each time the bank reaches 10% of combined maximum health, that amount is spent and five
 * staggered timed stacks of a speed buff are applied. A stat hook turns each buff stack into extra
 * movement speed, so the bonus falls off in steps as the stacks expire.
 */
using BepInEx.Configuration;
using QualaRen;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.Items.Green
{
    public class BioticAdapter : ItemBase<BioticAdapter>
    {
        public static BuffDef speedBuff;
        public override string ItemName => "Biotic Adapter";
        public override string ConfigName => "Biotic Adapter";
        public override string ItemLangTokenName => "BIOTIC_ADAPTER";
        public override string ItemPickupDesc => "Gain a movement speed boost when healed.";
        public override string ItemFullDescription => "Store <style=cIsHealing>100%</style> <style=cStack>(+100% per stack)</style> of healing as <style=cIsHealing>Soul Energy</style>. After your <style=cIsHealing>Soul Energy</style> reaches <style=cIsHealing>10%</style> of your <style=cIsHealing>maximum health</style>, increase <style=cIsUtility>movement speed</style> by <style=cIsUtility>150%</style>, fading over <style=cIsUtility>1</style> <style=cStack>(+0.5 per stack)</style> seconds.";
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
            speedBuff = ScriptableObject.CreateInstance<BuffDef>();
            speedBuff.isHidden = false;
            speedBuff.isDebuff = false;
            speedBuff.canStack = true;
            speedBuff.buffColor = new Color32(139, 255, 128, 255);
            speedBuff.name = "Biotic Adapter Movement Speed";
            speedBuff.iconSprite = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC1/MoveSpeedOnKill/bdKillMoveSpeed.asset").WaitForCompletion().iconSprite;
            ContentAddition.AddBuffDef(speedBuff);

            HealthComponent.onCharacterHealServer += HealthComponent_onCharacterHealServer;
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender)
            {
                int buffCount = sender.GetBuffCount(speedBuff);
                // Each stack adds 0.3 to the multiplier: five fresh stacks give the full 150%, and
                // the four left after the first expires give 120%.
                args.moveSpeedMultAdd += buffCount * 0.3f;
            }
        }

        private void HealthComponent_onCharacterHealServer(HealthComponent healthComponent, float amount, ProcChainMask procChainMask)
        {
            CharacterBody body = healthComponent.body;
            if (!body)
            {
                return;
            }
            Inventory inventory = body.inventory;
            if (!inventory)
            {
                return;
            }
            int itemCount = inventory.GetItemCount(instance.ItemDef);
            if (itemCount <= 0)
            {
                return;
            }

            BioticAdapterController controller = body.GetComponent<BioticAdapterController>();
            // The first heal on a body only attaches the controller; that heal's amount is not
            // banked.
            if (controller == null)
            {
                body.gameObject.AddComponent<BioticAdapterController>();
                return;
            }
            // Healing is scaled by stack count: a 20 heal with 2 stacks banks 40.
            controller.healingStored += amount * itemCount;
            float healingRequirement = healthComponent.fullCombinedHealth * 0.1f;
            // At most one burst per heal, and the remainder carries over. With 500 maximum health
            // the requirement is 50, so 130 banked triggers once and leaves 80 for the next heal.
            if (controller.healingStored >= healingRequirement)
            {
                controller.healingStored -= healingRequirement;

                int times = 5;
                // 1 s for one stack plus 0.5 s for each extra stack: 3 stacks give 2 s.
                float totalDuration = 1 + ((itemCount - 1) * 0.5f);
                // Old stacks are cleared so a new burst resets to five rather than piling on.
                body.ClearTimedBuffs(speedBuff);
                for (int i = 0; i < times; i++)
                {
                    // Durations step evenly up to the total: with 1 s they are 0.2, 0.4, 0.6, 0.8
                    // and 1.0 s, so one stack expires every fifth of the duration.
                    body.AddTimedBuff(speedBuff, totalDuration * (i + 1) / times);
                }

                EffectData effectData = new EffectData
                {
                    origin = body.corePosition
                };
                CharacterMotor characterMotor = body.characterMotor;
                bool facesMovement = false;
                // The effect points along the move direction while moving, otherwise along the
                // body's facing.
                if (characterMotor)
                {
                    Vector3 moveDirection = characterMotor.moveDirection;
                    if (moveDirection != Vector3.zero)
                    {
                        effectData.rotation = Util.QuaternionSafeLookRotation(moveDirection);
                        facesMovement = true;
                    }
                }
                if (!facesMovement)
                {
                    effectData.rotation = body.transform.rotation;
                }
                EffectManager.SpawnEffect(RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MoveSpeedOnKillActivate"), effectData, true);
            }
        }
    }
}
