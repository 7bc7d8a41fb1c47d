using ContractKillerHost;
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void BootGoesThroughTheContentUpdateToTheMainMenuWithTheProfileAndTheCatalogue()
        {
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            for (int frame = 0; frame < 120 && Application.loadedLevelName != "GUI"; frame++)
            {
                EngineLoop.Frame();
            }
            EngineLoop.Frame();

            Assert.Equal("GUI", Application.loadedLevelName);
            Assert.True(Singleton.Created);
            Assert.Equal(1, Singleton.Player.Level);
            Assert.NotNull(Singleton.Player.PrimaryWeapon);
            Assert.IsType<WeaponShopItem>(Singleton.ShopConfig.FindItemById("M390"));
            Assert.NotNull(Singleton.ShopConfig.FindGroup("consumables"));
            Assert.IsType<SafehouseScreen>(ScreensManager.Instance.CurrentScreen);
        }
    }
}
