/*
 * Defines the shared base for every custom item: subclasses supply names, text, tier, model, icon
 * and display rules, and CreateItem turns them into an ItemDef and registers it with ItemAPI.
 * Main.Awake creates each concrete subclass by reflection, lets the config set AIBlacklisted, then
 * calls Init, which is expected to call CreateLang and CreateItem. The GetCount helpers read stack
 * counts of that ItemDef at run time.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.Items
{
    public abstract class ItemBase
    {
        public virtual ItemTag[] ItemTags { get; set; } = { };
        public virtual bool CanRemove { get; } = true;
        public virtual bool AIBlacklisted { get; set; } = false;

        /// <summary>
        /// These static icons load when ItemBase is first initialised, so Main.assetBundle must
        /// already be loaded by then; Main.Awake loads the bundle before it creates any item.
        /// </summary>
        public static Sprite questionMarkIcon = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/Common/MiscIcons/texMysteryIcon.png").WaitForCompletion();
        public static Sprite whiteIcon = Main.assetBundle.LoadAsset<Sprite>("texWhiteIcon.png");
        public static Sprite greenIcon = Main.assetBundle.LoadAsset<Sprite>("texGreenIcon.png");
        public static Sprite redIcon = Main.assetBundle.LoadAsset<Sprite>("texRedIcon.png");
        public static Sprite voidIcon = Main.assetBundle.LoadAsset<Sprite>("texVoidIcon.png");
        
        public ItemDef ItemDef;

        public abstract string ItemName { get; }

        public abstract string ConfigName { get; }

        public abstract string ItemLangTokenName { get; }

        public abstract string ItemPickupDesc { get; }

        public abstract string ItemFullDescription { get; }

        public abstract string ItemLore { get; }

        public abstract ItemTier Tier { get; }

        public abstract GameObject ItemModel { get; }

        public abstract Sprite ItemIcon { get; }

        public abstract void Init(ConfigFile config);

        public abstract ItemDisplayRuleDict CreateItemDisplayRules();

        /// <summary>
        /// Default does nothing; subclasses override it to bind their own config entries.
        /// </summary>
        public virtual void CreateConfig(ConfigFile config)
        {
        }

        /// <summary>
        /// Keys must match the tokens CreateItem writes, e.g. ItemLangTokenName "FOO" gives
        /// "ITEM_DORLEVIA_FOO_NAME" in both places.
        /// </summary>
        protected virtual void CreateLang()
        {
            LanguageAPI.Add("ITEM_DORLEVIA_" + ItemLangTokenName + "_NAME", ItemName);
            LanguageAPI.Add("ITEM_DORLEVIA_" + ItemLangTokenName + "_PICKUP", ItemPickupDesc);
            LanguageAPI.Add("ITEM_DORLEVIA_" + ItemLangTokenName + "_DESCRIPTION", ItemFullDescription);
            LanguageAPI.Add("ITEM_DORLEVIA_" + ItemLangTokenName + "_LORE", ItemLore);
        }

        /// <summary>
        /// Builds and registers the ItemDef from the overridden properties, so AIBlacklisted must
        /// be set before this runs, as Main.ValidateItem does before calling Init.
        /// </summary>
        protected void CreateItem()
        {
            if (AIBlacklisted)
            {
                // Copies the existing tags into a list and appends AIBlacklist, then replaces the
                // array.
                ItemTags = new List<ItemTag>(ItemTags) { ItemTag.AIBlacklist }.ToArray();
            }

            ItemDef = ScriptableObject.CreateInstance<ItemDef>();
            ItemDef.name = "ITEM_DORLEVIA_" + ItemLangTokenName;
            ItemDef.nameToken = "ITEM_DORLEVIA_" + ItemLangTokenName + "_NAME";
            ItemDef.pickupToken = "ITEM_DORLEVIA_" + ItemLangTokenName + "_PICKUP";
            ItemDef.descriptionToken = "ITEM_DORLEVIA_" + ItemLangTokenName + "_DESCRIPTION";
            ItemDef.loreToken = "ITEM_DORLEVIA_" + ItemLangTokenName + "_LORE";

            ItemDef.deprecatedTier = Tier;

            // Tiers with no case here, such as lunar or boss, fall back to the shared
            // question-mark model.
            var fallbackModel = ItemDef.deprecatedTier switch
            {
                ItemTier.Tier1 => Main.whiteModel,
                ItemTier.Tier2 => Main.greenModel,
                ItemTier.Tier3 => Main.redModel,
                ItemTier.VoidTier1 => Main.voidModel,
                ItemTier.VoidTier2 => Main.voidModel,
                ItemTier.VoidTier3 => Main.voidModel,
                ItemTier.VoidBoss => Main.voidModel,
                _ => Main.questionMarkModel,
            };
            // A null ItemModel takes the tier fallback, e.g. a Tier2 item with no model gets
            // Main.greenModel.
            ItemDef.pickupModelPrefab = ItemModel ?? fallbackModel;

            var fallbackIcon = ItemDef.deprecatedTier switch
            {
                ItemTier.Tier1 => whiteIcon,
                ItemTier.Tier2 => greenIcon,
                ItemTier.Tier3 => redIcon,
                ItemTier.VoidTier1 => voidIcon,
                ItemTier.VoidTier2 => voidIcon,
                ItemTier.VoidTier3 => voidIcon,
                ItemTier.VoidBoss => voidIcon,
                _ => questionMarkIcon,
            };
            ItemDef.pickupIconSprite = ItemIcon ?? fallbackIcon;

            ItemDef.hidden = false;
            ItemDef.canRemove = CanRemove;
            // With no tags, ItemDef.tags keeps whatever value the new ItemDef already had.
            if (ItemTags.Length > 0)
            {
                ItemDef.tags = ItemTags;
            }

            ItemAPI.Add(new CustomItem(ItemDef, CreateItemDisplayRules()));
        }

        public virtual void Hooks()
        {
        }

        public int GetCount(CharacterBody body)
        {
            // Unity's boolean check also treats destroyed objects as missing, so a dead body or
            // absent inventory counts as 0.
            if (!body || !body.inventory)
            {
                return 0;
            }

            return body.inventory.GetItemCount(ItemDef);
        }

        public int GetCount(CharacterMaster master)
        {
            if (!master || !master.inventory)
            {
                return 0;
            }

            return master.inventory.GetItemCount(ItemDef);
        }

        /// <summary>
        /// Counts any given ItemDef rather than this item's own.
        /// </summary>
        public int GetCountSpecific(CharacterBody body, ItemDef itemDef)
        {
            if (!body || !body.inventory)
            {
                return 0;
            }
            return body.inventory.GetItemCount(itemDef);
        }
    }
}
