/*
 * Checks the Backfire item through the game host. A monster that uses a skill gains a hex buff,
 * but only while some player holds the item. When a monster with enough hex hits a player, its hex
 * is cleared and, after a short delay, player-team missile orbs are fired from it. Player orbs of
 * scale 5.5 travel slower than other orbs. Each test starts its own run on the plug-in that the
 * Game collection's fixture started.
 */
using System.Linq;
using QualaRen.Items.Green;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using Xunit;

namespace QualaRen.Tests
{
    [Collection("Game")]
    public class BackfireTests
    {
        /// <summary>
        /// The fixture is taken only so that xunit starts the plug-in before these tests; the
        /// constructor does nothing with it.
        /// </summary>
        public BackfireTests(GameFixture game)
        {
        }

        [Fact]
        public void MonsterSkillsAddHexOnlyWhileAPlayerHoldsBackfire()
        {
            Play.NewRun();
            // This player lacks the item, so the monster's skill must give no hex even though a
            // player is present.
            Play.Player();
            var monster = Play.Monster(10);
            GameHost.UseSkill(monster);
            Assert.Equal(0, monster.GetBuffCount(Backfire.hex));

            var player = Play.Player(Play.Def<Backfire>());
            var skill = monster.GetComponent<GenericSkill>();
            // Stock is read first to show that hex does not block skills: each of the seven uses
            // still spends one charge.
            int stock = skill.stock;
            for (int i = 0; i < 7; i++)
            {
                GameHost.UseSkill(monster);
            }
            Assert.Equal(7, monster.GetBuffCount(Backfire.hex));
            Assert.Equal(stock - 7, skill.stock);
            GameHost.UseSkill(player);
            // A player's own skill gives that player no hex.
            Assert.Equal(0, player.GetBuffCount(Backfire.hex));
        }

        [Fact]
        public void DamageClearsHexAndLaunchesAMissilePerThreeHexForThePlayers()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<Backfire>());
            var monster = Play.Monster(10);
            // This monster ends with only two hex, fewer than three, so its hit on the player
            // leaves that hex in place and fires nothing.
            var twice = Play.Monster(-10);
            for (int i = 0; i < 7; i++)
            {
                GameHost.UseSkill(monster);
            }
            GameHost.UseSkill(twice);
            GameHost.UseSkill(twice);
            GameHost.Damage(monster, player, 1);
            GameHost.Damage(twice, player, 1);
            Assert.Equal(0, monster.GetBuffCount(Backfire.hex));
            Assert.Equal(2, twice.GetBuffCount(Backfire.hex));

            // Timing of the missiles: none at 0.18 s, the first by 0.20 s, the second by 0.26 s,
            // then no more. Seven hex give two missiles, one for each full three.
            EngineHost.Step(0.18f);
            Assert.Empty(GameHost.Orbs);
            EngineHost.Step(0.02f);
            Assert.Single(GameHost.Orbs);
            EngineHost.Step(0.06f);
            Assert.Equal(2, GameHost.Orbs.Count);
            EngineHost.Step(0.5f);
            Assert.Equal(2, GameHost.Orbs.Count);
            foreach (MicroMissileOrb orb in GameHost.Orbs)
            {
                // Each missile deals 1.5 times the hexed monster's damage, is on the player team
                // and starts at that monster's hurt box.
                Assert.Equal(monster.damage * 1.5f, orb.damageValue);
                Assert.Equal(TeamIndex.Player, orb.teamIndex);
                Assert.Equal(monster.mainHurtBox.transform.position, orb.origin);
            }
            Assert.Equal(2, Play.Live<EffectComponent>("MissileTrail").Length);
            Assert.Equal(2, Play.Live<EffectComponent>("TracerBrothertDeath").Length);
            Assert.Equal(2, twice.GetBuffCount(Backfire.hex));

            // With a second stack, three hex now give two more orbs (the count goes from 2 to 4),
            // so the missiles per three hex grow with the stack count.
            GameHost.GiveItem(player, Play.Def<Backfire>(), 1);
            GameHost.UseSkill(twice);
            GameHost.Damage(twice, player, 1);
            EngineHost.Step(0.3f);
            Assert.Equal(4, GameHost.Orbs.Count);
        }

        [Fact]
        public void HookedBeginSlowsOnlyPlayerOrbsOfTheItemsScale()
        {
            Play.NewRun();
            var target = Play.Monster(40);
            // Local helper: it aims a missile orb at a target 40 units away and reads the orb's
            // duration after AddOrb, where the item's hook can change it.
            float Duration(TeamIndex team, float scale)
            {
                var orb = new MicroMissileOrb { origin = Vector3.zero, target = target.mainHurtBox, teamIndex = team, scale = scale };
                OrbManager.instance.AddOrb(orb);
                return orb.duration;
            }
            // Only a player orb of scale 5.5 is slowed, to 10 s. A monster orb, or a player orb of
            // scale 6.8, keeps 40/55 ≈ 0.727 s.
            Assert.Equal(10f, Duration(TeamIndex.Player, 5.5f), 3);
            Assert.Equal(40f / 55f, Duration(TeamIndex.Monster, 5.5f), 3);
            Assert.Equal(40f / 55f, Duration(TeamIndex.Player, 6.8f), 3);
        }
    }
}
