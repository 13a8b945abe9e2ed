/*
 * Checks GuildProgress's rank permissions and level arithmetic through static calls alone, with no
 * game loop or data folder.
 */
using SelvaNex;
using Xunit;

namespace SelvaNex.Tests
{
    public class GuildRulesTests
    {
        [Fact]
        public void PermissionsFollowRankAndMasterAlwaysPasses()
        {
            var perms = GuildProgress.NewPerms();
            Assert.False(GuildProgress.Has(perms, 0, GuildProgress.PermKick));
            Assert.True(GuildProgress.Has(perms, 1, GuildProgress.PermInvite));
            // A null table still lets the master rank pass, but denies rank 1.
            Assert.True(GuildProgress.Has(null, GuildProgress.RankMaster, GuildProgress.PermKick));
            Assert.False(GuildProgress.Has(null, 1, GuildProgress.PermInvite));
            // Zeroing a rank's entry in the table drops every permission that rank had.
            perms[1] = 0;
            Assert.False(GuildProgress.Has(perms, 1, GuildProgress.PermInvite));
        }

        [Fact]
        public void CapacityGrowsByTenLevelsAndXpCostIsQuadratic()
        {
            // Capacity steps up at level 10 (50 at 9, 60 at 10).
            Assert.Equal(50, GuildProgress.Capacity(9));
            Assert.Equal(60, GuildProgress.Capacity(10));
            Assert.Equal(3000, GuildProgress.XpToNext(1));
            Assert.Equal(7000, GuildProgress.XpToNext(3));
            // At the maximum level no XP is needed for a next level.
            Assert.Equal(0, GuildProgress.XpToNext(GuildProgress.MaxLevel));
        }
    }
}
