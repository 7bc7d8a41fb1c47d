/*
 * Runs the tutorial store window: it first offers three weapons, then two upgrades for the weapon
 * that was bought. InitializationDelegate instantiates the prefab and calls Init. Init builds the
 * offer plates and reads the "TutorialSteps" value from storage, then either resumes at the
 * upgrade stage or finishes at once. Update polls the plates each frame. Buying a weapon stores
 * the next step and rebuilds the window for stage 21, 22 or 23. Buying an upgrade stores
 * "goto_tutorialbuy_prefinish" and starts a 0.6 s close delay, after which "is_finished" is
 * written and the window notifies tutorialEndDelegate and destroys itself.
 */
using System;
using UnityEngine;

public class Tutorial_Step_3_BuyWindow : MonoBehaviour
{
    private GameObject buyButton1;
    private GameObject buyButton2;
    private GameObject buyButton3;
    private GameObject offer1StoreItemPlate;
    private GameObject offer2StoreItemPlate;
    private GameObject offer3StoreItemPlate;
    public Weapon _weaponForEquip = null;

    /// <summary>
    /// The stage is 1 while weapons are offered. It is 21, 22 or 23 after the first, second or
    /// third weapon was bought. Update treats any value above 20 as the upgrade stage.
    /// </summary>
    private int stage;
    public Action tutorialEndDelegate;
    /// <summary>
    /// Both values start at -1 so that the first Update sees a change and fills the currency
    /// widget.
    /// </summary>
    private int LastSoftCurrency = -1;
    private int LastHardCurrency = -1;
    /// <summary>
    /// This holds the real-time close deadline. A value of 0 or below means no close is pending.
    /// </summary>
    private float TimeToDestroy = -1;
    private ShopConfigItem upgradeItem1;
    private ShopConfigItem upgradeItem2;
    private ShopConfigItem upgradeItem3;

    /// <summary>
    /// This is a static flag. When it is false, Init skips the stored step and always opens at the
    /// weapon stage.
    /// </summary>
    public static bool _NEEDCHECK_TUTORIAL3_STEPS = true;

    /// <summary>
    /// Init always builds the three-plate weapon stage first. The stored-step check below may then
    /// replace it with an upgrade stage or close the window. It turns off the new-content check,
    /// and CloseTutorial3 turns it back on.
    /// </summary>
    private void Init()
    {
        GUIManager.NeedCheckForNewContentAvailable = false;
        InitBuyButtonsAndPlates(true);
        ShopConfigItem conf = null;
        conf = Singleton.ShopConfig.FindItemById("Bronson");
        (conf as WeaponShopItem).Weapon.ResetPurchaseEquip();
        offer1StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().Init(conf, buyButton1, false);

        conf = Singleton.ShopConfig.FindItemById("M390");
        (conf as WeaponShopItem).Weapon.ResetPurchaseEquip();
        offer2StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().Init(conf, buyButton2);

        conf = Singleton.ShopConfig.FindItemById("XSR50");
        (conf as WeaponShopItem).Weapon.ResetPurchaseEquip();
        offer3StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().Init(conf, buyButton3);

        transform.FindChild("UpgradeYouWeapon30Parent").gameObject.SetActiveRecursively(false);
        transform.FindChild("UpgradeYouWeapon60Parent").gameObject.SetActiveRecursively(false);
        transform.FindChild("YouCanParent").gameObject.SetActiveRecursively(true);

        transform.FindChild("Title/TitleText").gameObject.SetActiveRecursively(true);
        transform.FindChild("Title/TitleTextUpgrade").gameObject.SetActiveRecursively(false);
        stage = 1;

        // The resume logic is skipped when the flag is off or the stored step is
        // "goto_tutorialbuy_step1". In that case the window stays at stage 1. "no_started" is the
        // default when nothing is stored.
        if (_NEEDCHECK_TUTORIAL3_STEPS && !StorageHelper.ReadString("TutorialSteps", "no_started").Equals("goto_tutorialbuy_step1"))
        {
            // Before any weapon has been chosen there is nothing to pass on. Otherwise the earlier
            // choice is taken back from the player's secondary weapon.
            if (StorageHelper.ReadString("TutorialSteps", "no_started").Equals("no_started") || StorageHelper.ReadString("TutorialSteps", "no_started").Equals("rewards_added"))
            { 
                _weaponForEquip = null;
            }
            else _weaponForEquip = Singleton.Player.SecondaryWeapon;

            // Each stored step2 value reopens its matching upgrade substage. For example,
            // "goto_tutorialbuy_step2_2" leads to InitForStage2(2) and stage 22.
            if (StorageHelper.ReadString("TutorialSteps", "no_started").Equals("goto_tutorialbuy_step2_1"))
            {
                InitForStage2(1);
                return;
            }
            if (StorageHelper.ReadString("TutorialSteps", "no_started").Equals("goto_tutorialbuy_step2_2"))
            {
                InitForStage2(2);

                return;
            }
            if (StorageHelper.ReadString("TutorialSteps", "no_started").Equals("goto_tutorialbuy_step2_3"))
            {

                InitForStage2(3);

                return;
            }
            // A stored prefinish value ends the tutorial at once, in the same way Update does
            // after the close delay.
            if (StorageHelper.ReadString("TutorialSteps", "no_started").Equals("goto_tutorialbuy_prefinish"))
            {
                HideButtons();

                MissionsScreen.ShouldSpawnMessage = true;
                MissionsScreen.ShouldPlayButtonBlink = true;
                StorageManagerCached.Write("TutorialSteps", "is_finished");
                CloseTutorial3();

                return;
            }
        } 
    }


    /// <summary>
    /// This destroys the weapon-stage objects and rebuilds only the outer two slots for upgrades.
    /// upgradeItem1 fills the left plate and upgradeItem3 fills the right plate. The substage picks
    /// which pair of upgrades is offered and sets the stage to 20 plus the substage.
    /// </summary>
    private void InitForStage2(int substage)
    { 
        DeInitBuyButtonsAndPlates();
        // The currency is written straight away because this can run from Init before any Update.
        transform.FindChild("CurrencyParent/Currency").gameObject.GetComponent<MulticurrencyWidget>().SetValues(new float[] { Singleton.Player.SoftCurrency, Singleton.Player.HardCurrency });

        transform.FindChild("Title/TitleText").gameObject.SetActiveRecursively(false);
        transform.FindChild("Title/TitleTextUpgrade").gameObject.SetActiveRecursively(true);
        InitBuyButtonsAndPlates(false);


        if (substage == 1)
        {
            upgradeItem1 = Singleton.ShopConfig.FindItemById("Acog_sniper");
            upgradeItem3 = Singleton.ShopConfig.FindItemById("Telescopic");

            transform.FindChild("UpgradeYouWeapon30Parent").gameObject.SetActiveRecursively(false);
            transform.FindChild("YouCanParent").gameObject.SetActiveRecursively(false);
            GameObject obj = transform.FindChild("UpgradeYouWeapon60Parent").gameObject;

            obj.SetActiveRecursively(true);
            // The hint text is filled from the localization entry named by the Context and Id on
            // the Text child. UpdateChildren is then called on the parent.
            LocalizationComponent loc = obj.transform.FindChild("Text").gameObject.GetComponent<LocalizationComponent>();
            SpriteText text = obj.transform.FindChild("Text").gameObject.GetComponent<SpriteText>();
            text.Text = Zenmetor.Localization.Strings.GetParticularString(loc.Context, loc.Id);

            obj.GetComponent<AlignedParent>().UpdateChildren();
            stage = 21;

        }

        if (substage == 2)
        {
            upgradeItem1 = Singleton.ShopConfig.FindItemById("M390_mag_2");
            upgradeItem3 = Singleton.ShopConfig.FindItemById("M390_mag_6");

            transform.FindChild("UpgradeYouWeapon30Parent").gameObject.SetActiveRecursively(false);
            transform.FindChild("UpgradeYouWeapon60Parent").gameObject.SetActiveRecursively(false);
            transform.FindChild("YouCanParent").gameObject.SetActiveRecursively(false);
            stage = 22;
        }

        if (substage == 3)
        {
            upgradeItem1 = Singleton.ShopConfig.FindItemById("XSR50_mag_2");
            upgradeItem3 = Singleton.ShopConfig.FindItemById("XSR50_mag_6");

            transform.FindChild("UpgradeYouWeapon30Parent").gameObject.SetActiveRecursively(false);
            transform.FindChild("UpgradeYouWeapon60Parent").gameObject.SetActiveRecursively(false);
            transform.FindChild("YouCanParent").gameObject.SetActiveRecursively(false);
            stage = 23;
        }


        // The weapon chosen earlier is assigned to both plates before their Init is called.
        offer1StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>()._weaponForEquip = _weaponForEquip;
        offer3StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>()._weaponForEquip = _weaponForEquip;
        offer1StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().Init(upgradeItem1, buyButton1);
        offer3StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().Init(upgradeItem3, buyButton3);
    }

    /// <summary>
    /// For each slot, this instantiates a buy button and a small item plate, parents them under the
    /// slot's BuyOffset and IconOffset, and zeroes their local position. With the middle slot
    /// dropped, the Offer2 name is hidden and the outer slots are moved toward the centre.
    /// </summary>
    private void InitBuyButtonsAndPlates(bool isNeedMiddlePlate)
    {
        //BuyButton1
        buyButton1 = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/Parts/BuyButton.prefab");
        buyButton1.transform.parent = transform.FindChild("Offset/Offer1/BuyOffset");
        buyButton1.transform.localPosition = Vector3.zero;
        //Item1
        offer1StoreItemPlate = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/StoreItemPlateSmall.prefab");
        offer1StoreItemPlate.transform.parent = transform.FindChild("Offset/Offer1/IconOffset");
        offer1StoreItemPlate.transform.localPosition = Vector3.zero;
        //BuyButton3
        buyButton3 = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/Parts/BuyButton.prefab");
        buyButton3.transform.parent = transform.FindChild("Offset/Offer3/BuyOffset");
        buyButton3.transform.localPosition = Vector3.zero;
        //Item3
        offer3StoreItemPlate = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/StoreItemPlateSmall.prefab");
        offer3StoreItemPlate.transform.parent = transform.FindChild("Offset/Offer3/IconOffset");
        offer3StoreItemPlate.transform.localPosition = Vector3.zero;

        if (isNeedMiddlePlate)
        {     //BuyButton2
            buyButton2 = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/Parts/BuyButton.prefab");
            buyButton2.transform.parent = transform.FindChild("Offset/Offer2/BuyOffset");
            buyButton2.transform.localPosition = Vector3.zero;
            //Item2
            offer2StoreItemPlate = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/StoreItemPlateSmall.prefab");
            offer2StoreItemPlate.transform.parent = transform.FindChild("Offset/Offer2/IconOffset");
            offer2StoreItemPlate.transform.localPosition = Vector3.zero;
        }
        else
        {
            transform.FindChild("Offset/Offer2/Name").gameObject.SetActiveRecursively(false);
            Vector3 position = Vector3.zero;
            position = transform.FindChild("Offset/Offer1").position;
            // These are world positions, and only x changes. For example, Offer1 at (-110, 20, 0)
            // becomes (-55, 20, 0), and Offer3 is moved the same way to x = 55.
            position.x = -55;
            transform.FindChild("Offset/Offer1").position = position;
            position = transform.FindChild("Offset/Offer3").position;
            position.x = 55;
            transform.FindChild("Offset/Offer3").position = position;
        }
    }

    /// <summary>
    /// This destroys whichever buttons and plates exist and sets each field to null. Unity's
    /// Destroy takes effect at the end of the frame, so the old objects remain until then.
    /// </summary>
    private void DeInitBuyButtonsAndPlates()
    {
        if (null != buyButton1) Destroy(buyButton1);
        if (null != buyButton2) Destroy(buyButton2);
        if (null != buyButton3) Destroy(buyButton3);

        buyButton1 = null;
        buyButton2 = null;
        buyButton3 = null;

        if (null != offer1StoreItemPlate) Destroy(offer1StoreItemPlate);
        if (null != offer2StoreItemPlate) Destroy(offer2StoreItemPlate);
        if (null != offer3StoreItemPlate) Destroy(offer3StoreItemPlate);

        offer1StoreItemPlate = null;
        offer2StoreItemPlate = null;
        offer3StoreItemPlate = null;
    }

    /// <summary>
    /// Update calls this on every frame of the close delay, and Init calls it on the prefinish
    /// path.
    /// </summary>
    private void HideButtons()
    {
        if (null != buyButton1) buyButton1.SetActiveRecursively(false);
        if (null != buyButton2) buyButton2.SetActiveRecursively(false);
        if (null != buyButton3) buyButton3.SetActiveRecursively(false);
    }

    private void Start()
    {


    }

    private void Update()
    {
        // Only one weapon purchase is handled per frame. The plates are checked in the order
        // Offer1, Offer2, Offer3.
        if (stage == 1)
        {
            if (offer1StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().IsBuyedByThisButton())
            {
                // The bought weapon becomes the player's secondary weapon. The next step is stored
                // before the window switches to upgrades.
                _weaponForEquip = offer1StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>()._weaponForEquip;
                Singleton.Player.SecondaryWeapon = _weaponForEquip;
                // Only the first offer uses WriteCached, and only the first offer adds 60 hard
                // currency to the player.
                StorageManagerCached.WriteCached("TutorialSteps", "goto_tutorialbuy_step2_1");
                Singleton.Player.AddHardCurrency(60, Player.CurrencySource.Tutorial, "CREDIT_NEW_PLAYER_CURRENCY", "Completed CK2 tutorial");

                InitForStage2(1);
                return;
            }

            if (offer2StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().IsBuyedByThisButton())
            {
                _weaponForEquip = offer2StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>()._weaponForEquip;
                Singleton.Player.SecondaryWeapon = _weaponForEquip;
                StorageManagerCached.Write("TutorialSteps", "goto_tutorialbuy_step2_2");
                InitForStage2(2);
                return;
            }

            if (offer3StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().IsBuyedByThisButton())
            {
                _weaponForEquip = offer3StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>()._weaponForEquip;
                Singleton.Player.SecondaryWeapon = _weaponForEquip;
                StorageManagerCached.Write("TutorialSteps", "goto_tutorialbuy_step2_3");
                InitForStage2(3);
                return;
            }

        }

        // The widget is rewritten only when either currency has changed since the last refresh.
        if (LastSoftCurrency != Singleton.Player.SoftCurrency || LastHardCurrency != Singleton.Player.HardCurrency)
        {
            transform.FindChild("CurrencyParent/Currency").gameObject.GetComponent<MulticurrencyWidget>().SetValues(new float[] { Singleton.Player.SoftCurrency, Singleton.Player.HardCurrency });
            LastSoftCurrency = Singleton.Player.SoftCurrency;
            LastHardCurrency = Singleton.Player.HardCurrency;
        }

        // Buying either upgrade stores the prefinish step and starts the close timer. ResetWeapon
        // is then called on the upgrade items.
        if (20 < stage)
        {
            if (offer1StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().IsBuyedByThisButton())
            {
                StorageManagerCached.Write("TutorialSteps", "goto_tutorialbuy_prefinish");
                // realtimeSinceStartup ignores the time scale. For example, a purchase at 100.0 s
                // closes the window on the first frame after 100.6 s.
                TimeToDestroy = Time.realtimeSinceStartup + 0.6f;
                ResetUpgrades();
                return;
            }

            if (offer3StoreItemPlate.GetComponent<Tutorial_Step_3_InitStoreItems>().IsBuyedByThisButton())
            {
                StorageManagerCached.Write("TutorialSteps", "goto_tutorialbuy_prefinish");
                TimeToDestroy = Time.realtimeSinceStartup + 0.6f;
                ResetUpgrades();
                return;
            }
        }

        // During the wait the buttons are hidden on every frame. Once real time passes the
        // deadline, the tutorial is marked finished and closed.
        if (0 < TimeToDestroy)
        {
            HideButtons();
            if (TimeToDestroy < Time.realtimeSinceStartup)
            {
                MissionsScreen.ShouldSpawnMessage = true;
                MissionsScreen.ShouldPlayButtonBlink = true;
                StorageManagerCached.Write("TutorialSteps", "is_finished");
                CloseTutorial3();
            }
        }
    }

    /// <summary>
    /// The listener is notified first. Then the new-content check that Init switched off is turned
    /// back on, and the window's own GameObject is destroyed.
    /// </summary>
    private void CloseTutorial3()
    {
        if (tutorialEndDelegate != null) tutorialEndDelegate();
        GUIManager.NeedCheckForNewContentAvailable = true;
        Destroy(gameObject);

    }

    /// <summary>
    /// Each non-null upgrade item is cast to WeaponUpgradeShopItem. A null entry is skipped.
    /// </summary>
    private void ResetUpgrades()
    {
        if (upgradeItem1 != null) (upgradeItem1 as WeaponUpgradeShopItem).ResetWeapon();
        if (upgradeItem2 != null) (upgradeItem2 as WeaponUpgradeShopItem).ResetWeapon();
        if (upgradeItem3 != null) (upgradeItem3 as WeaponUpgradeShopItem).ResetWeapon();
    }

    /// <summary>
    /// This instantiates the window, places it at local z 850 and runs Init before returning the
    /// component. Because Init runs here, the plates exist before the first Update.
    /// </summary>
    public static UnityEngine.Object InitializationDelegate()
    { 
        GameObject loadedObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Tutorial/Prefabs/Tutorial3BuyWindow.prefab");
        Tutorial_Step_3_BuyWindow t = loadedObject.GetComponent<Tutorial_Step_3_BuyWindow>();

       t.transform.localPosition = new Vector3(0, 0, 850);
        t.Init();
        return t;
    }
}
