using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    public class ClientShellTests
    {
        [Fact]
        public void StartReachesTheLoginScreen()
        {
            using var g = new GameDriver();
            Assert.True(g.Until(() => g.Shows("ENTRAR"), 300), "a tela de login não apareceu");
            Assert.Empty(g.Errors);
        }
    }
}
