using Melnovia;
using Xunit;

namespace IdleRocket.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewPlayerBootsToRunningWithFirstRocketAndStation()
        {
            TestGame.Start();
            var slots = TestGame.Game.SaveData.Slots;
            Assert.Equal("Rocket1", slots[0].StructureId);
            Assert.Equal("SpaceStationEarth", slots[1].StructureId);
            Assert.True(slots[0].Components[0].Tier > 0);
            Assert.Equal(2, TestGame.Root.AllStructures.Count);
            Assert.NotNull(TestGame.Root.RocketHUD);
        }
    }
}
