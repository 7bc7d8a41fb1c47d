/*
 * Drives the store in the engine test host: buying weapons, attachments, consumables, armor,
 * bundles, credits packs and gifts, the insufficient-funds popup, sale badges, stats screens,
 * in-mission stores and one-time offers popped on the return to the menu. Tests boot to the menu
 * or start a mission, open a store group through the screens manager, then find item plates by
 * item id and tap their buttons, one frame per tap. Each test checks the player's balances, weapon
 * and item state, saved keys, popup titles and logged events.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;
using Zenmetor.Kontagent;

namespace ContractKiller.Tests
{
    public class StoreTests : EngineTest
    {
        static Player Boot()
        {
            BootToMenu();
            return Singleton.Player;
        }

        static Player Play(string missionId)
        {
            StartMission(missionId);
            SkipIntro();
            return Singleton.Player;
        }

        static void ReloadGUI()
        {
            // Reloads the GUI scene and waits three seconds so offer and gift popups raised on
            // entry have time to appear.
            Loading.Load("GUI");
            RunSeconds(3f);
        }

        static PopupWindow OfferPopup(string title)
        {
            // The offer content sits one level below its popup window, so the window is read from
            // the parent and its title must match.
            ByEventOfferPopup offer = Find<ByEventOfferPopup>();
            PopupWindow popup = offer == null ? null : offer.transform.parent.GetComponent<PopupWindow>();
            Assert.True(popup != null && popup.transform.FindTransform("TitleText").GetComponent<SpriteText>().Text == title);
            return popup;
        }

        static StoreScreen OpenStore(string group)
        {
            // The init callback picks the group before the store shows; the frame lets it build
            // its plates.
            ScreensManager.Instance.SwitchScreen<StoreScreen>(s => ((StoreScreen)s).Init(group));
            EngineLoop.Frame();
            return (StoreScreen)ScreensManager.Instance.CurrentScreen;
        }

        static InventoryStoreFrontItemPlate Plate(ScreenBase screen, string itemId)
        {
            // First throws if the group has no plate with this id, which fails the test.
            return screen.GetComponentInChildren<SVStoreFrontItemContainer>().Plates.First(p => p.GetItemId() == itemId);
        }

        static UIButton Button(InventoryStoreFrontItemPlate plate, string part)
        {
            Transform t = plate.transform.FindTransform(part);
            // The buy button is held by a handler component, while other parts keep a child named
            // Button.
            UIButton button = t == null ? null : (part == "BuyButton" ? t.GetComponent<BuyEquipEquippedHandler>().BuyButton : t.FindTransform("Button").GetComponent<UIButton>());
            // Turns a destroyed button into a real null, since Unity's == reports destroyed
            // objects as null but Assert.Null does not.
            return button == null ? null : button;
        }

        static T[] Parts<T>(InventoryStoreFrontItemPlate plate) where T : Component
        {
            // Includes inactive children so hidden badges and bars are found too.
            return plate.GetComponentsInChildren<T>(true);
        }

        static void Tap(UIButton button)
        {
            button.Press();
            EngineLoop.Frame();
        }

        static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType(typeof(T)) as T;
        }

        static string[] PopupTitles()
        {
            // Titles of every popup window currently in the scene.
            return Object.FindObjectsOfType(typeof(PopupWindow)).Cast<PopupWindow>()
                .Select(p => p.transform.FindTransform("TitleText").GetComponent<SpriteText>().Text).ToArray();
        }

        [Fact]
        public void BuyingAWeaponOnItsPlateDebitsTheCashSavesOwnershipAndOffersEquip()
        {
            Player player = Boot();
            // Bronson is expected to cost 1500: 2000 − 1500 leaves 500.
            player.AddSoftCurrency(2000, Player.CurrencySource.None, "test", "test", null);
            InventoryStoreFrontItemPlate plate = Plate(OpenStore("sniper_rifle"), "Bronson");
            Weapon bronson = Singleton.WeaponManager.GetWeaponById(7);

            Tap(Button(plate, "BuyButton"));

            Assert.Equal(500, player.SoftCurrency);
            Assert.True(bronson.Purchased);
            Assert.True(StorageHelper.ReadBool("Weapon7.Purchased", false));
            // The purchase also brings the weapon's magazine 2 and scope 8.
            Assert.True(bronson.IsMagazinePurchased(2) && bronson.IsScopePurchased(8));
            Assert.Contains(bronson, Singleton.WeaponManager.GetObtainedWeaponsList());
            Assert.True(Singleton.WeaponManager.GetObtainedWeaponsList()[0].Equiped);
            // Once owned, the buy button is gone, equip shows and the plate offers one upgrade
            // button.
            Assert.Null(Button(plate, "BuyButton"));
            Assert.True(plate.transform.FindTransform("EquipButton").FindTransform("Button").gameObject.activeSelf);
            Assert.Single(Parts<UpgradeButtonHandler>(plate));

            Tap(plate.transform.FindTransform("EquipButton").FindTransform("Button").GetComponent<UIButton>());
            Assert.NotNull(Find<WeaponEquipSelect>());
        }

        [Fact]
        public void TheStoresGroupTabsFromTheHomeScreenOpenEachVisibleGroupToBuyIn()
        {
            Player player = Boot();
            player.AddSoftCurrency(2500, Player.CurrencySource.None, "test", "test", null);
            int medkits = player.MedkitsAmount;
            Tap(ScreensManager.Instance.CurrentScreen.transform.Find("StoreButton").GetComponent<UIButton>());
            StoreScreen store = Assert.IsType<StoreScreen>(ScreensManager.Instance.CurrentScreen);
            Transform tabs = store.transform.Find("GroupButtons");
            // Tabs shown must be exactly the catalogue's groups, in catalogue order.
            Assert.Equal(Singleton.ShopConfig.groups.Select(g => g.id), tabs.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));

            Tap(tabs.Find("sniper_rifle").GetComponent<UIButton>());
            Tap(Button(Plate(store, "Bronson"), "BuyButton"));
            Tap(tabs.Find("consumables").GetComponent<UIButton>());
            Tap(Button(Plate(store, "medkits_3"), "BuyButton"));

            Assert.True(Singleton.WeaponManager.GetWeaponById(7).Purchased);
            // Buying medkits_3 adds three medkits, and the store stays on the last tab picked.
            Assert.Equal(medkits + 3, player.MedkitsAmount);
            Assert.Equal("consumables", store.GetSelectedGroupId());
        }

        [Fact]
        public void WithoutEnoughCashTheBuyOpensInsufficientFundsWithCoveringPacksThatClosesOnceCovered()
        {
            Player player = Boot();
            player.AddSoftCurrency(1000, Player.CurrencySource.None, "test", "test", null);
            InventoryStoreFrontItemPlate plate = Plate(OpenStore("sniper_rifle"), "M390");

            // M390 is expected to cost 2500 against 1000 held, so the popup asks for 2500 − 1000 =
            // 1500 more and nothing is charged.
            Tap(Button(plate, "BuyButton"));

            InsufficientFunds popup = Find<InsufficientFunds>();
            Assert.NotNull(popup);
            Assert.Contains("YOU NEED 1,500 MORE CASH", PopupTitles());
            Assert.Equal(1000, player.SoftCurrency);
            Assert.False(Singleton.WeaponManager.GetWeaponById(16).Purchased);
            // Collects the amounts of the pack offers still active in the popup.
            string[] packs = new[] { "Offer", "Offer1", "Offer2" }.Select(o => popup.transform.FindTransform(o))
                .Where(o => o.gameObject.activeSelf).Select(o => o.FindTransform("NCurrency").GetComponent<SpriteText>().Text).ToArray();
            Assert.Equal(new[] { "5,000", "30,000", "70,000" }, packs);
            Transform free = popup.transform.FindTransform("GetFreeButton");
            Assert.True(free.gameObject.activeSelf);
            // The free-cash button must fail with the no-network popup while offline.
            Application.internetReachability = NetworkReachability.NotReachable;
            Tap(free.Find("ButtonOffset/Button").GetComponent<UIButton>());
            Assert.Contains("NO NETWORK CONNECTION", PopupTitles());

            // Adding the missing 1500 covers the lack, closing the popup; the retried buy then
            // spends all 2500, leaving 0.
            player.AddSoftCurrency(1500, Player.CurrencySource.None, "test", "test", null);
            RunSeconds(0.2f);
            Assert.Null(Find<InsufficientFunds>());
            Tap(Button(plate, "BuyButton"));
            Assert.True(Singleton.WeaponManager.GetWeaponById(16).Purchased);
            Assert.Equal(0, player.SoftCurrency);
        }

        [Fact]
        public void ALackBeyondEveryPackOffersOnlyTheBiggestPackOfThatCurrency()
        {
            Player player = Boot();
            ((InventoryShopItem)Singleton.ShopConfig.FindItemById("XSR50")).price = 500;
            // XSR50 is set to 500 credits against a balance of 0, so the lack exceeds every pack
            // and only the biggest pack, 140, is offered.
            Tap(Button(Plate(OpenStore("sniper_rifle"), "XSR50"), "BuyButton"));

            InsufficientFunds popup = Find<InsufficientFunds>();
            Assert.Contains("YOU NEED 500 MORE CREDITS", PopupTitles());
            Assert.Equal("140", popup.transform.FindTransform("Offer").FindTransform("NCurrency").GetComponent<SpriteText>().Text);
            Assert.False(popup.transform.FindTransform("Offer1", true).gameObject.activeSelf);
        }

        [Fact]
        public void ACreditsPackIsCreditedOnlyWhenTheBillingCompletesThePurchase()
        {
            Player player = Boot();
            InventoryStoreFrontItemPlate plate = Plate(OpenStore("credits"), "credits_2");
            // Clears the static purchase requests and alerts so only those from this test are
            // checked.
            AInAppPurchase.RequestedPurchases.Clear();
            AJavaTools.UI.Alerts.Clear();

            Application.internetReachability = NetworkReachability.NotReachable;
            // Offline, the buy shows the no-network popup and raises no confirmation alert.
            Tap(Button(plate, "BuyButton"));
            Assert.Empty(AJavaTools.UI.Alerts);
            Assert.Contains("NO NETWORK CONNECTION", PopupTitles());

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            try
            {
            Tap(Button(plate, "BuyButton"));
            // Online, a confirmation alert appears first and no purchase is requested until it is
            // answered.
            AJavaTools.UI.Alert confirmation = AJavaTools.UI.Alerts.Single();
            Assert.Empty(AInAppPurchase.RequestedPurchases);
            // Answers the confirmation through the callback the alert names, with the value the
            // test expects to accept it.
            GameObject.Find(confirmation.GameObjectName).SendMessage(confirmation.CallbackMethod, "-1");
            RunSeconds(0.2f);

            Assert.Equal(new[] { "ck2_credits_2" }, AInAppPurchase.RequestedPurchases);
            // Requesting the purchase credits nothing; only the billing completion below adds the
            // 60 credits.
            Assert.Equal(0, player.HardCurrency);
            Assert.DoesNotContain("ERROR", PopupTitles());
            Assert.DoesNotContain("LOADING...", PopupTitles());

            AInAppPurchase.CompletePurchaseForTest("ck2_credits_2");
            EngineLoop.Frame();

            Assert.Equal(60, player.HardCurrency);
            // The completed purchase records that hard currency was bought, logs a success event
            // and reports the purchase.
            Assert.True(StorageHelper.ReadBool("ByEventOfferSaves_HardCurrencyPurchased", false));
            Assert.Contains(Kontagent.Events, e => e.St2 == "IAP_SUCCESS" && e.Name == "POUCH_OF_CREDITS");
            Assert.Contains("iap:ck2_credits_2:Buy", PlayHaven.PlayHavenManager.Requests);
            Assert.Contains("SUCCESS", PopupTitles());

            InventoryStoreFrontItemPlate starter = Plate(OpenStore("bundles"), "direct_starter_pack");
            Assert.Equal("STARTER PACK", starter.transform.FindTransform("ShopPlateName").GetComponent<SpriteText>().Text);
            Assert.Equal("$1.99", starter.transform.FindTransform("ShopPlatePrice").GetComponent<SpriteText>().Text);
            Tap(Button(starter, "BuyButton"));
            // The starter pack shows a loading popup that clears within 0.2 s; each tap makes its
            // own request, so two taps give two.
            Assert.Contains("LOADING...", PopupTitles());
            RunSeconds(0.2f);
            Assert.DoesNotContain("LOADING...", PopupTitles());
            Tap(Button(starter, "BuyButton"));
            Assert.Equal(2, AInAppPurchase.RequestedPurchases.Count(p => p == "ck2_direct_starter_pack"));
            }
            finally
            {
                // Puts the network back to unreachable whatever happened, since reachability is
                // static.
                Application.internetReachability = NetworkReachability.NotReachable;
            }
        }

        [Fact]
        public void TheUpgradeBadgeCountsBuyableAttachmentsAndTheUpgradesScreenBuysAndFitsOne()
        {
            Player player = Boot();
            // 300 XP brings the player to level 2, which makes one attachment for Hunting_Rifle
            // buyable, shown on the red badge as 1.
            player.AddXp(300);
            player.AddSoftCurrency(2000, Player.CurrencySource.None, "test", "test", null);
            StoreScreen store = OpenStore("sniper_rifle");
            Weapon rifle = Singleton.WeaponManager.GetWeaponById(999);
            UpgradeButtonHandler upgrade = Parts<UpgradeButtonHandler>(Plate(store, "Hunting_Rifle")).Single();

            Assert.Equal(2, player.Level);
            Assert.Empty(Parts<UpgradeButtonHandler>(Plate(store, "Bronson")));
            Assert.True(upgrade.transform.Find("AvailCountOffset/RedBadge1").gameObject.activeSelf);
            Assert.Equal("1", upgrade.transform.Find("AvailCountOffset/RedBadge1/AvailableCount1").GetComponent<SpriteText>().Text);

            Tap(upgrade.transform.FindTransform("Button").GetComponent<UIButton>());
            UpgradesScreen upgrades = Assert.IsType<UpgradesScreen>(ScreensManager.Instance.CurrentScreen);
            InventoryStoreFrontItemPlate telescopic = Plate(upgrades, "Telescopic");
            Tap(Button(telescopic, "BuyButton"));

            // The telescopic scope is expected to cost 1200: 2000 − 1200 leaves 800, and no
            // upgrade stays available.
            Assert.Equal(800, player.SoftCurrency);
            Assert.True(rifle.IsScopePurchased(9));
            Assert.Equal(0, rifle.GetAvailableUpgradesCount());
            Assert.Contains(9, StorageHelper.ReadXml<System.Collections.Generic.List<int>>("Weapon999.PurchasedScopes"));
            // Equipping fits scope 9 and saves it as the current scope.
            Tap(telescopic.transform.FindTransform("EquipButton").FindTransform("Button").GetComponent<UIButton>());
            Assert.Equal(9, rifle.CurrentScopeId);
            Assert.Equal(9, StorageHelper.ReadInt("Weapon999.CurrentScopeId", -1));

            Transform categories = upgrades.transform.Find("CategoryButtons");
            Tap(categories.Find("silencers").GetComponent<UIButton>());
            // The silencers category shows one plate and magazines none.
            Assert.Equal(new[] { "Silencer_sniper" }, upgrades.GetComponentInChildren<SVStoreFrontItemContainer>().Plates.Select(p => p.GetItemId()));
            Tap(categories.Find("magazines").GetComponent<UIButton>());
            Assert.Empty(upgrades.GetComponentInChildren<SVStoreFrontItemContainer>().Plates);
        }

        [Fact]
        public void ConsumablesAreBoughtAgainAndAgainWhileArmorIsBoughtOnceUntilItWearsOut()
        {
            Player player = Boot();
            player.AddXp(300);
            player.AddSoftCurrency(3000, Player.CurrencySource.None, "test", "test", null);
            int medkits = player.MedkitsAmount, grenades = player.GetCurrentGrenadesCount();
            StoreScreen store = OpenStore("consumables");

            // Two medkit packs and one grenade pack add 6 medkits and 3 grenades and cost 900
            // together: 3000 − 900 = 2100.
            Tap(Button(Plate(store, "medkits_3"), "BuyButton"));
            Tap(Button(Plate(store, "medkits_3"), "BuyButton"));
            Tap(Button(Plate(store, "grenades_3"), "BuyButton"));
            Assert.Equal(medkits + 6, player.MedkitsAmount);
            Assert.Equal(grenades + 3, player.GetCurrentGrenadesCount());
            Assert.Equal(2100, player.SoftCurrency);

            store.SelectGroup("armor");
            EngineLoop.Frame();
            InventoryStoreFrontItemPlate armor = Plate(store, "armor_light");
            DurabilityHandler bar = Parts<DurabilityHandler>(armor).Single();
            // The durability bar is hidden until the armor is bought.
            Assert.False(bar.gameObject.activeSelf);
            Tap(Button(armor, "BuyButton"));
            // Light armor costs 700: 2100 − 700 leaves 1400; it arrives at full uses, so no buy
            // button and a full bar of width 100.
            Assert.Equal(1400, player.SoftCurrency);
            Assert.Equal(player.CurrArmor.MaxUsesCount, player.CurrArmor.UsesCount);
            Assert.Null(Button(armor, "BuyButton"));
            Assert.True(bar.gameObject.activeSelf);
            Assert.Equal(100f, bar.transform.FindTransform("Fill").GetComponent<PackedSprite>().width);
            // Reopening the armor tab still shows no buy button while the armor is at full uses.
            Tap(store.transform.Find("GroupButtons/armor").GetComponent<UIButton>());
            Assert.Null(Button(Plate(store, "armor_light"), "BuyButton"));

            // Wearing one use off makes the armor buyable again, for another 700: 1400 − 700 =
            // 700.
            player.CurrArmor.UsesCount--;
            Tap(store.transform.Find("GroupButtons/armor").GetComponent<UIButton>());
            Tap(Button(Plate(store, "armor_light"), "BuyButton"));
            Assert.Equal(700, player.SoftCurrency);
            Assert.Equal(player.CurrArmor.MaxUsesCount, player.CurrArmor.UsesCount);
        }

        [Fact]
        public void SaleBadgesShowTheColourTextCountdownOrNewAndGoAwayOnPurchaseOrWhenTheSaleEnds()
        {
            Player player = Boot();
            player.AddHardCurrency(100, Player.CurrencySource.None, "test", "test");
            StoreScreen store = OpenStore("consumables");
            // At the starting level the knives show the New badge; after the XP, reopening the
            // group shows the red sale badge.
            Assert.True(Parts<SaleBadgeHandler>(Plate(store, "knives_20")).Single().BadgeNewSprite.gameObject.activeSelf);
            player.AddXp(300);
            store = OpenStore("consumables");
            InventoryStoreFrontItemPlate knives = Plate(store, "knives_20");
            SaleBadgeHandler sale = Parts<SaleBadgeHandler>(knives).Single();
            EngineLoop.Frame();

            Assert.True(sale.BadgeRedSprite.gameObject.activeSelf);
            Assert.Equal("SALE", sale.BadgeRedSprite.transform.FindTransform("SaleText").GetComponent<SpriteText>().text);
            // The countdown is hours, minutes and seconds, with at least two digits for hours.
            Assert.Matches(@"^\d{2,}:\d{2}:\d{2}$", sale.BadgeRedSprite.transform.FindTransform("SaleTimer").GetComponent<SpriteText>().Text);
            // The sale price is 7 with the old price 10 shown beside it; buying spends 100 − 7 =
            // 93 left.
            Assert.Equal("7", Button(knives, "BuyButton").transform.Find("PriceParent/Price").GetComponent<SpriteText>().Text);
            Assert.Equal("10", Button(knives, "BuyButton").transform.Find("OldPriceParent/Price").GetComponent<SpriteText>().Text);

            Tap(Button(knives, "BuyButton"));
            Assert.Equal(93, player.HardCurrency);
            // The badge stays after the purchase, since knives are bought again and again.
            Assert.True(sale != null);

            // Moving the sale end into the past removes the badge within 0.1 s.
            Singleton.ShopConfig.FindItemById("knives_20").overrideEnd = System.DateTime.UtcNow.AddDays(-1);
            RunSeconds(0.1f);
            Assert.True(sale == null);

            store.SelectGroup("armor");
            EngineLoop.Frame();
            Assert.True(Parts<SaleBadgeHandler>(Plate(store, "armor_light")).Single().BadgeNewSprite.gameObject.activeSelf);
            store.SelectGroup("sniper_rifle");
            EngineLoop.Frame();
            InventoryStoreFrontItemPlate xsr = Plate(store, "XSR50");
            // XSR50 shows the orange badge, which goes with its plate's badge once bought.
            Assert.True(Parts<SaleBadgeHandler>(xsr).Single().BadgeOrangeSprite.gameObject.activeSelf);
            Tap(Button(xsr, "BuyButton"));
            Assert.Empty(Parts<SaleBadgeHandler>(xsr));
        }

        [Fact]
        public void TheStatsButtonComparesAWeaponShowsAnItemsInfoAndABundlesContentsClosedByItsPurchase()
        {
            Player player = Boot();
            player.AddHardCurrency(20, Player.CurrencySource.None, "test", "test");
            StoreScreen store = OpenStore("sniper_rifle");
            Tap(Button(Plate(store, "M390"), "StatsButton"));
            CompareItemsScreen compare = Assert.IsType<CompareItemsScreen>(ScreensManager.Instance.CurrentScreen);
            Assert.Equal(Singleton.WeaponManager.GetWeaponById(16), compare.TappedWeaponItem.Weapon);
            Transform left = compare.transform.Find("LeftItem/Parameters"), right = compare.transform.Find("RightItem/Parameters");
            // Bar width is 200 × damage ÷ the largest damage; a weapon with half the largest
            // damage gives 100.
            Assert.Equal(200f * compare.LeftWeapon.Damage / Singleton.WeaponManager.MaxDamage, left.Find("Damage/Bar/FillGray").GetComponent<PackedSprite>().width, 3);
            foreach (string stat in new[] { "Damage", "Range", "Capacity", "FireRate", "Accuracy" })
            {
                float l = left.Find(stat + "/Bar/FillGray").GetComponent<PackedSprite>().width, r = right.Find(stat + "/Bar/FillGray").GetComponent<PackedSprite>().width;
                PackedSprite[] diff = left.Find("ColorBars/" + stat + "Bar").GetComponentsInChildren<PackedSprite>();
                // The difference bar on the left is green when the left weapon's stat is larger,
                // red when smaller and absent when equal; its width totals |l − r|.
                Assert.Equal(l == r ? new string[0] : new[] { l > r ? "Green" : "Red" }, diff.Select(p => p.name));
                Assert.Equal(System.Math.Abs(l - r), diff.Sum(p => p.width), 3);
            }

            store = OpenStore("consumables");
            Tap(Button(Plate(store, "medkits_5"), "StatsButton"));
            // An item's stats button opens a popup named for the item.
            Assert.Contains("MEDKITS", PopupTitles());

            store = OpenStore("bundles");
            InventoryStoreFrontItemPlate bundle = Plate(store, "starter_pack");
            Tap(Button(bundle, "StatsButton"));
            BundlePackDialog dialog = Find<BundlePackDialog>();
            Assert.NotNull(dialog);
            // Buying the bundle closes its contents dialog and costs 15 credits: 20 − 15 leaves 5.
            Tap(Button(bundle, "BuyButton"));
            Assert.True(dialog == null);
            Assert.Equal(5, player.HardCurrency);
        }

        [Fact]
        public void AnEmptyGrenadeButtonOffersThePacksOfTheEquippedFlashbang()
        {
            Player player = Play("c1_m2");
            player.CurrentGrenade = Singleton.GrenadesManager.GetGrenadeTypeByID("0");
            // Adds the negative of the current count to empty the equipped flashbangs.
            player.AddGrenades("0", -player.GetCurrentGrenadesCount());
            player.AddSoftCurrency(1000, Player.CurrencySource.None, "test", "test", null);
            // Tapping the empty grenade button opens the in-mission store with the flashbang
            // packs.
            Tap(Utils.FindComponent<UIButton>(World.HUD.transform, "GrenadeButton", true));

            InMissionStore store = Find<InMissionStore>();
            Transform Offer(int offer) => Utils.FindObject(store.gameObject, "Offer" + offer).transform;
            Assert.Equal(new[] { "3 FLASHBANGS", "5 FLASHBANGS", "10 FLASHBANGS" }, Enumerable.Range(0, 3).Select(i => Offer(i).FindTransform("Name").GetComponent<SpriteText>().Text));
            Tap(Offer(0).FindTransform("BuyButton").GetComponent<BuyEquipEquippedHandler>().BuyButton);
            // Buying the first offer gives 3 flashbangs and keeps flashbang type 0 equipped.
            Assert.Equal(3, player.GetCurrentGrenadesCount());
            Assert.Equal("0", player.CurrentGrenade.ID);
        }

        [Fact]
        public void AnEmptyMedkitButtonPausesTheMissionForAStoreOfThreeMedkitPacksThatBuysAndUnpausesOnClose()
        {
            Player player = Play("c1_m2");
            // Adds the negative of the current count so the medkit button is empty.
            player.AddMedkits(-player.MedkitsAmount);
            player.AddSoftCurrency(1000, Player.CurrencySource.None, "test", "test", null);
            Tap(Utils.FindComponent<UIButton>(World.HUD.transform, "MedkitButton", true));

            InMissionStore store = Find<InMissionStore>();
            Assert.True(World.IsPaused);
            Assert.Contains("BUY MEDKITS", PopupTitles());
            Transform Offer(int offer) => Utils.FindObject(store.gameObject, "Offer" + offer).transform;
            string Text(int offer, string part) => Offer(offer).FindTransform(part).GetComponent<SpriteText>().Text;
            UIButton Buy(int offer) => Offer(offer).FindTransform("BuyButton").GetComponent<BuyEquipEquippedHandler>().BuyButton;
            Assert.Equal(new[] { "3 MEDKITS", "5 MEDKITS", "10 MEDKITS" }, Enumerable.Range(0, 3).Select(i => Text(i, "Name")));
            // The amount shown on each offer is the count held, 0 before buying.
            Assert.Equal("0", Text(0, "AmountCount"));
            Assert.Contains(AStats.Flurry.Events, e => e.Name == "INGAME_STORE_CONSUMABLE_CLICKED" && (string)e.Parameters["Item name"] == "medkit");

            Tap(Buy(0));
            Assert.Equal(3, player.MedkitsAmount);
            // The three-medkit pack costs 300: 1000 − 300 leaves 700, which the store's single
            // currency widget also shows.
            Assert.Equal(700, player.SoftCurrency);
            Assert.Equal(700, Assert.Single(store.transform.parent.GetComponentsInChildren<MulticurrencyWidget>(true)).Soft);
            // The offers now show the 3 held.
            Assert.Equal("3", Text(2, "AmountCount"));
            Assert.Contains(AStats.Flurry.Events, e => e.Name == "INGAME_STORE_CONSUMABLE_PURCHASED" && (string)e.Parameters["Item name"] == "MEDKITS");

            // The ten-medkit pack is beyond 700, so it opens insufficient funds and buys nothing.
            Tap(Buy(2));
            Assert.NotNull(Find<InsufficientFunds>());
            Assert.Equal(3, player.MedkitsAmount);
            Assert.Equal(0, player.HardCurrency);
            AJavaTools.UI.Alerts.Clear();
            // Buying a pack from the insufficient-funds popup raises a single confirmation alert.
            Tap(Utils.FindTransform(Find<InsufficientFunds>().transform, "Offer").FindTransform("BuyButton").GetComponent<BuyEquipEquippedHandler>().BuyButton);
            Assert.Single(AJavaTools.UI.Alerts);

            Tap(Utils.FindComponent<UIButton>(store.transform.parent.gameObject, "CloseButton"));
            RunSeconds(0.2f);
            // Closing destroys the store and resumes the mission.
            Assert.True(store == null);
            Assert.False(World.IsPaused);
        }

        [Fact]
        public void ALevelUpOfferPopsUpOnTheReturnToTheMenuSellsItsItemAtTheDiscountOnceAndLetsTheNextOfferFollow()
        {
            Player player = Boot();
            // 1100 XP brings the player to level 3, and the balance is set to exactly 1500.
            player.AddXp(1100);
            player.AddSoftCurrency(1500 - player.SoftCurrency, Player.CurrencySource.None, "test", "test", null);
            // A level-up flag and a completed mission make the reloaded menu pop the level-up
            // offer.
            GUIUtils.WasLevelUp = true;
            Singleton.MissionManager.LastCompletedMissionId = "c1_m2";
            ReloadGUI();

            Assert.Equal(3, player.Level);
            OfferPopup("LEVEL UP OFFER");
            Assert.DoesNotContain("CONTRACT BONUS", PopupTitles());
            ByEventOfferPopup offer = Find<ByEventOfferPopup>();
            InventoryStoreFrontItemPlate plate = offer.GetComponentInChildren<InventoryStoreFrontItemPlate>();
            Assert.Equal("Grab the Bronson at a discount.", offer._OfferText.Text);
            // The offer sells Bronson at 30% off: 1500 × 0.7 = 1050, and buying leaves 1500 − 1050
            // = 450.
            Assert.Equal("1,050", Button(plate, "BuyButton").transform.Find("PriceParent/Price").GetComponent<SpriteText>().Text);
            Assert.Equal("30% OFF", Parts<SaleBadgeHandler>(plate).Single().BadgeRedSprite.transform.FindTransform("SaleText").GetComponent<SpriteText>().text);
            Assert.Equal(1500, offer._mcWidget.Soft);

            Tap(Button(plate, "BuyButton"));
            RunSeconds(0.2f);
            Assert.Equal(450, player.SoftCurrency);
            Assert.True(Singleton.WeaponManager.GetWeaponById(7).Purchased);
            Assert.True(offer == null);
            // The bought offer's id is kept in the pipe-separated list of taken offers, so it does
            // not return.
            Assert.Contains("oto_level3_bronson", StorageHelper.ReadString("ByEventOfferSaves_GetBehindOffersIDs", "").Split('|'));

            // On the next menu return the next offer, the contract bonus, shows instead.
            ReloadGUI();
            OfferPopup("CONTRACT BONUS");
            Assert.DoesNotContain("LEVEL UP OFFER", PopupTitles());
        }

        [Fact]
        public void AnOfferOfAnOwnedWeaponIsRefusedAndClosingAnOfferAsksFirstThenLogsItAsNotBought()
        {
            Player player = Boot();
            // With Bronson already owned the level-up offer for it is refused and the contract
            // bonus shows in its place.
            Singleton.WeaponManager.GetWeaponById(7).Purchase();
            player.AddXp(1100);
            GUIUtils.WasLevelUp = true;
            Singleton.MissionManager.LastCompletedMissionId = "c1_m2";
            ReloadGUI();

            PopupWindow offer = OfferPopup("CONTRACT BONUS");
            Assert.DoesNotContain("LEVEL UP OFFER", PopupTitles());
            PopupWindow AreYouSure() => Object.FindObjectsOfType(typeof(PopupWindow)).Cast<PopupWindow>()
                .SingleOrDefault(p => p.transform.FindTransform("TitleText").GetComponent<SpriteText>().Text == "ARE YOU SURE?");
            Tap(Utils.FindComponent<UIButton>(offer.gameObject, "CloseButton"));
            // Back in the confirmation keeps the offer open; Leave closes both.
            Tap(Utils.FindComponent<UIButton>(AreYouSure().gameObject, "BackButton"));
            RunSeconds(0.2f);
            Assert.Null(AreYouSure());
            Assert.True(offer != null);

            Tap(Utils.FindComponent<UIButton>(offer.gameObject, "CloseButton"));
            Tap(Utils.FindComponent<UIButton>(AreYouSure().gameObject, "LeaveButton"));
            RunSeconds(0.2f);
            Assert.Null(AreYouSure());
            Assert.True(offer == null);
            // Leaving logs the offer as not bought, with the item and its price of 5.
            Assert.Contains(AStats.Flurry.Events, e => e.Name == "ONE_TIME_OFFER" && (string)e.Parameters["Item name"] == "MEDKITS" && (int)e.Parameters["Item price"] == 5 && !(bool)e.Parameters["Purchased"]);
            Assert.Equal(0, player.HardCurrency);

            // Pausing the application saves the pause time, which must fall within the last
            // minute.
            EngineLoop.Pause(true);
            Assert.True(StorageHelper.ReadXml<System.DateTime>("ByEventOffer_OnPauseTime", System.DateTime.MinValue) > System.DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void NewGiftsAreAnnouncedOnlyOutsideTheTutorialAndAGiftTakenInTheGiftsStoreIsGivenOnce()
        {
            // With two tutorial parts completed the menu is still in the tutorial, so no gift
            // announcement; finishing the third part announces one gift.
            StorageManagerCached.Write("Options.TutorialPartsCompleted", 2);
            Player player = Boot();
            Assert.DoesNotContain("NEW GIFTS", PopupTitles());
            StorageManagerCached.Write("Options.TutorialPartsCompleted", 3);
            GUIUtils.OnTutorialFinished();
            Assert.Contains("NEW GIFTS", PopupTitles());
            Assert.Contains(Object.FindObjectsOfType(typeof(PopupWindow)).Cast<PopupWindow>(), p => p.transform.FindTransform("CustomText").GetComponent<SpriteText>().Text == "You have new gifts (1). Collect them in the Store.");

            int medkits = player.MedkitsAmount;
            StoreScreen store = OpenStore("gifts");
            Transform free = Plate(store, "medkit_gift").transform.FindTransform("BuyButton").FindTransform("Other");
            Assert.Equal("FREE", free.FindTransform("BuyLabel").GetComponent<SpriteText>().Text);
            Tap(free.GetComponent<UIButton>());
            Assert.Equal(medkits + 1, player.MedkitsAmount);
            // Taking the free gift adds one medkit and turns the gift record's last field from 0
            // to 1, so it is given once.
            Assert.Equal("gift_1*medkit_gift*1", StorageHelper.ReadString("DONATES_AllDonates", ""));
            Assert.Empty(store.GetComponentInChildren<SVStoreFrontItemContainer>().Plates);
            // With no gift left the group has no plates and is hidden, and no announcement follows
            // on the next menu.
            Assert.False(Singleton.ShopConfig.FindGroup("gifts").visible);

            ReloadGUI();
            Assert.DoesNotContain("NEW GIFTS", PopupTitles());
        }

        [Fact]
        public void GiftsOfTheSameWeaponOrOfAnOwnedOneAreLeftOutAndAWeaponBoughtInTheStoreLeavesTheGifts()
        {
            // g1 and g2 are both Bronson, so only g1 stays; the g3 gift of Hunting_Rifle is left
            // out, and gift_1 comes in too.
            StorageManagerCached.Write("DONATES_AllDonates", "g1*Bronson*0|g2*Bronson*0|g3*Hunting_Rifle*0");
            Player player = Boot();
            string[] Gifts() => Singleton.ShopConfig.FindGroup("gifts").itemRefs.Select(r => r.id).ToArray();
            Assert.Equal(new[] { "g1", "gift_1" }, Gifts());

            player.AddSoftCurrency(1500, Player.CurrencySource.None, "test", "test", null);
            // Buying Bronson in the store drops its gift g1.
            Tap(Button(Plate(OpenStore("sniper_rifle"), "Bronson"), "BuyButton"));
            Assert.Equal(new[] { "gift_1" }, Gifts());
        }
    }
}
