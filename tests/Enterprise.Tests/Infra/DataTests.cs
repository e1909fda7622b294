using System;
using Infra.Resource;
using Xunit;

namespace Enterprise.Tests.Infra
{
    public class DataTests
    {
        [Fact]
        public void ProximoDiaUtil_de_sexta_e_segunda()
        {
            Assert.Equal(new DateTime(2026, 12, 14), Data.ObterProximoDiaUtil(new DateTime(2026, 12, 11)));
        }
    }
}
