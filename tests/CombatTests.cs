using System;
using System.IO;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    [Collection("PlayerLoop")]
    public class CombatTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "selvanex-combat-" + Guid.NewGuid().ToString("N"));

        public CombatTests() { StaticState.Restore(); Application.SetDataFolder(dir); }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Application.SetDataFolder(null);
            try { Directory.Delete(dir, true); } catch { }
        }

        // Um duelo de uma rodada como o MatchManager roda: arco contra a arma sorteada do bot; o
        // lugar do jogador vai para um bot também. As armas batem de verdade e a partida acaba.
        [Fact]
        public void BotDuelDealsDamageAndEnds()
        {
            UnityEngine.Random.InitState(7);
            var mm = new GameObject("Partida").AddComponent<MatchManager>();
            mm.StartMatch(new MatchConfig { mode = MatchMode.Duel1v1Bot, p1Weapon = 3, roundsToWin = 1, botDifficulty = 2 });
            Assert.Equal(2, mm.fighters.Count);
            foreach (Fighter f in mm.fighters)
            {
                f.brain = new BotBrain(2);
                Assert.NotNull(f.weapon);
                Assert.Same(f, f.weapon.owner);
            }
            Assert.IsType<Bow>(mm.fighters[0].weapon);

            for (int i = 0; i < 60 * 180 && mm.state != MatchManager.State.MatchEnd; i++) PlayerLoop.Frame();

            Assert.Equal(MatchManager.State.MatchEnd, mm.state);
            Assert.Equal(1, mm.score[mm.winnerTeam]);
            Assert.Contains(mm.results, r => r.damage > 0f);
            Assert.Contains(mm.results, r => r.team == mm.winnerTeam && r.damage > 0f);
        }

        // A Ultimate das Katares liga a superarmadura só enquanto dura; terminada, ela desliga.
        [Fact]
        public void KatarsUltimateEndsSuperArmor()
        {
            UnityEngine.Random.InitState(7);
            var mm = new GameObject("Partida").AddComponent<MatchManager>();
            mm.StartMatch(new MatchConfig { mode = MatchMode.Duel1v1Bot, p1Weapon = 7, roundsToWin = 1, botDifficulty = 2 });
            Fighter me = mm.fighters[0];
            Assert.IsType<Katars>(me.weapon);
            mm.fighters[1].brain = null;
            me.ult = 100f;
            Assert.True(me.weapon.TryUlt());
            Assert.True(me.superArmor);
            for (int i = 0; i < 60 * 10 && me.weapon.Busy; i++) PlayerLoop.Frame();

            Assert.False(me.weapon.Busy);
            Assert.False(me.superArmor);
        }

        // Trocar de arma no meio da Suprema do cajado encerra a Suprema: a superarmadura e a mira
        // travada não ficam com a arma nova.
        [Fact]
        public void StaffSupremeCutByAWeaponSwapFreesTheFighter()
        {
            UnityEngine.Random.InitState(7);
            var mm = new GameObject("Partida").AddComponent<MatchManager>();
            mm.StartMatch(new MatchConfig { mode = MatchMode.Duel1v1Bot, p1Weapon = 5, roundsToWin = 1, botDifficulty = 2 });
            Fighter f = mm.fighters[0];
            Assert.IsType<Staff>(f.weapon);
            Assert.True(f.weapon.TrySupreme());
            for (int i = 0; i < 60; i++) PlayerLoop.Frame();
            Assert.True(f.lockFacing && f.superArmor);

            f.SwitchWeapon(3);
            for (int i = 0; i < 10; i++) PlayerLoop.Frame();

            Assert.False(f.superArmor);
            Assert.False(f.lockFacing);
        }
    }
}
