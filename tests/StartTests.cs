/*
 * Checks that starting the game fixture registers each item correctly and writes the config,
 * mostly by reading state the shared GameFixture has already built. The tests compare each item's
 * properties against the catalog, the language strings and the tier-based models and icons. One
 * test starts a separate example process with its own config folder, so that a disabled entry is
 * read on a fresh start. The final test reads a particle colour from a VFX prefab.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using QualaRen.Items;
using RoR2;
using UnityEngine;
using Xunit;

namespace QualaRen.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one GameFixture instance and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;

        public StartTests(GameFixture game) => this.game = game;

        [Fact]
        public void StartRegistersEveryItemWithItsTextsTierFallbacksAndTag()
        {
            Assert.Equal(11, game.Main.Items.Count);
            // Sequence equality is ordered, so registration order must match the catalog order.
            Assert.Equal(game.Main.Items.Select(item => item.ItemDef), ItemCatalog.allItemDefs);
            foreach (var item in game.Main.Items)
            {
                var def = item.ItemDef;
                Assert.Equal(item.ItemName, Language.GetString(def.nameToken));
                Assert.Equal(item.ItemPickupDesc, Language.GetString(def.pickupToken));
                Assert.Equal(item.ItemFullDescription, Language.GetString(def.descriptionToken));
                Assert.Equal(item.ItemLore, Language.GetString(def.loreToken));
                Assert.Equal(item.Tier, def.deprecatedTier);
                // Any tier other than Tier1 or Tier2 is expected to use the red model and red
                // icon.
                Assert.Same(def.deprecatedTier switch { ItemTier.Tier1 => Main.whiteModel, ItemTier.Tier2 => Main.greenModel, _ => Main.redModel }, def.pickupModelPrefab);
                Assert.Same(def.deprecatedTier switch { ItemTier.Tier1 => ItemBase.whiteIcon, ItemTier.Tier2 => ItemBase.greenIcon, _ => ItemBase.redIcon }, def.pickupIconSprite);
                Assert.Equal(new[] { ItemTag.AIBlacklist }, def.tags);
            }
            Assert.Empty(game.StartLog);
        }

        [Fact]
        public void AnItemTypeCanOnlyBeCreatedOnce()
        {
            // A second construction of an already-created item type must throw, and the existing
            // instance must keep its ItemDef.
            Assert.Throws<System.InvalidOperationException>(() => new Items.Green.Backfire());
            Assert.NotNull(Items.Green.Backfire.instance.ItemDef);
        }

        [Fact]
        public void ConfigFileHoldsBothEntriesForEveryItem()
        {
            var text = File.ReadAllText(Path.Combine(game.ConfigFolder, "VELREZO.QualaRen.cfg"));
            foreach (var item in game.Main.Items)
            {
                // Takes the text from the item's header up to the next line starting with "[". If
                // the header is absent, IndexOf returns -1 and Substring throws.
                var section = text.Substring(text.IndexOf("[Item: " + item.ConfigName + "]")).Split("\n[")[0];
                Assert.Contains("Enable Item? = true", section);
                Assert.Contains("Blacklist Item from AI Use? = false", section);
            }
        }

        [Fact]
        public void AnItemDisabledInTheConfigIsNotRegisteredOnTheNextStart()
        {
            var folder = Path.Combine(game.ConfigFolder, "disabled");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "VELREZO.QualaRen.cfg"), "[Item: Backfire]\nEnable Item? = false\n");
            // Only Backfire is disabled, so 10 of the 11 items should still be listed.
            var start = new ProcessStartInfo("dotnet", $"example.dll \"{folder}\"") { RedirectStandardOutput = true, WorkingDirectory = System.AppContext.BaseDirectory };
            using var example = Process.Start(start);
            // The output is read to the end before WaitForExit, so a full pipe cannot block the
            // child process.
            var output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Assert.Equal(0, example.ExitCode);
            Assert.DoesNotContain("Backfire", output);
            Assert.Contains("Biotic Adapter (Tier2)", output);
            Assert.Equal(10, output.Split('\n').Count(line => line.Contains("(Tier")));
            Assert.DoesNotContain("[Error]", output);
        }

        [Fact]
        public void SoulstealerBrightFlashTakesItsNewStartColour()
        {
            var flash = VFX.Soulstealer.prefab.transform.Find("Rotator/Scaler/Particles/BrightFlash").GetComponent<ParticleSystem>();
            Assert.Equal(Color.white, flash.main.startColor.color);
        }
    }
}
