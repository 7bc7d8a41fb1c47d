/*
 * Shows a popup telling the player how much more soft or hard currency an item needs and offers up
 * to three currency packs large enough to cover the gap. Init wraps this GameObject in a popup,
 * opens the IAP request dialog whose cancel closes that popup, and lays out the offers. Update
 * then recomputes the shortfall each frame, closing the popup once the player can afford the item
 * and retitling it otherwise. ShowOffers chooses and positions the packs, and InitOffer fills each
 * pack's labels, icons and buy button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class InsufficientFunds : MonoBehaviour
{
    private string _nameId;
    private int _price;
    private string _currency;

    private PopupWindow _mainPopup;
    /// <summary>
    /// Last shortfall seen, so Update acts only when the balance changes.
    /// </summary>
    private int _prevLack;

    /// <summary>
    /// Smallest pack that covers the shortfall, or the largest pack when none does.
    /// </summary>
    private CurrencyShopItem _nearestOffer;

	public InsufficientFunds()
	{
	}

	/// <summary>
	/// Any currency string other than "soft" is treated as hard currency.
	/// </summary>
	private bool _isCurrencySoft
	{
		get
		{
			return _currency == "soft";
		}
	}

    /// <summary>
    /// Price minus current balance, e.g. price 500 with 320 soft currency gives 180; zero or below
    /// means the player can now afford the item.
    /// </summary>
    private int _lack
    {
		get { return _price - (_isCurrencySoft ? Singleton.Player.SoftCurrency : Singleton.Player.HardCurrency); }
    }

    private string _youNeed
    {
        get
        {
            return string.Format(Zenmetor.Localization.Strings.GetString("YOU NEED {0} MORE {1}"), Utils.SplitWithCommas(_lack), _localizedCurrency);
        }
    }

    /// <summary>
    /// Outside missions the title is the shortfall text, which changes with the balance; this is
    /// why Update sets it again.
    /// </summary>
    private string _title
    {
        get
		{
			if( GUIUtils.IsInMission )
			{
				return string.Format(Zenmetor.Localization.Strings.GetString("BUY {0}"), Zenmetor.Localization.Strings.GetString(_nameId));
			}
			else
			{
				return _youNeed;
			}
        }
    }

    private string _localizedCurrency
    {
        get
        {
            return (_isCurrencySoft ? Zenmetor.Localization.Strings.GetString("CASH") : Zenmetor.Localization.Strings.GetString("IDS_HARD_CURRENCY"));
        }
    }

    /// <summary>
    /// The three fields must be set before _title and _lack are read. _prevLack is captured right
    /// away, so the first Update only retitles if the balance has changed since. The request
    /// dialog's cancel closes the main popup.
    /// </summary>
    public void Init(string nameId, int price, string currency, string iconPrefabPath, Action onCloseAction)
    {
		gameObject.name = "InsufficientFunds";
        _nameId = nameId;
        _price = price;
        _currency = currency;

        _mainPopup = PopupsManager.CreatePopupWindow(_title, gameObject, true);
        _prevLack = _lack;
        Singleton.IAPLoading.CreateRequestDialog(_title, () => _mainPopup.Close());
        _mainPopup.AddOnClosePressedDelegate(OnClose);
        if (null != onCloseAction)
        {
            _mainPopup.AddOnCloseDelegate(onCloseAction);
        }
		
		ShowOffers();
		
		if( GUIUtils.IsInMission )
		{
			SpriteText text = Utils.FindComponent<SpriteText>(transform, "YouNeed");
			text.Text = _youNeed;
		}
		else	// Otherwise, icon must must be overwritten
		{
			if( iconPrefabPath != string.Empty )
			{
				GameObject icon = Utils.LoadAndInstantiateFromAssetBundles(iconPrefabPath);
				icon.transform.parent = Utils.FindTransform(transform, "IconOffset");
				icon.transform.localPosition = Vector3.zero;
			}
		}

		// The free-currency button is hooked only when this child path exists and carries a
		// UIButton.
		Transform freeButton = transform.FindChild("Offset/GetFreeButton/ButtonOffset/Button");
		if ( null != freeButton )
		{
			UIButton button = freeButton.gameObject.GetComponent<UIButton>();
			if ( button != null )
			{
				GUIUtils.HookButton(button, CommonGUI.OnFreeGoldTapped );
			}
		}
		GUIUtils.SetToVisibleLayer(gameObject);
}

    public void OnClose()
    {
        if (GUIUtils.IsInGUI)
        {
            PlayHavenHelper.InsufficientFundsClosedInStore();
        }
    }

    /// <summary>
    /// e.g. with _prevLack 180, buying a 200 pack gives -20 and closes the popup; a change to 50
    /// only retitles it.
    /// </summary>
    private void Update()
    {
        int lack = _lack;
        if (lack == _prevLack)
        {
            return;
        }
        else
        {
            _prevLack = lack;
            if (lack <= 0)
            {
                _mainPopup.Close();
            }
            else
            {
                _mainPopup.SetTitle(_title);                
            }
        }
    }

    /// <summary>
    /// Gathers distinct packs of the matching currency from all groups while tracking the largest.
    /// It keeps packs of at least the shortfall, sorted ascending, first three only. With a
    /// shortfall of 180 and packs of 100, 250, 500, 1000 and 2500, the offers are 250, 500 and
    /// 1000.
    /// </summary>
    private void ShowOffers()
    {
        List<CurrencyShopItem> offers = new List<CurrencyShopItem>();
        CurrencyShopItem maxOffer = null;
        foreach (ShopConfigGroup group in Singleton.ShopConfig.groups )
        {
            if (group.itemRefs == null)
            {
                continue;
            }
            foreach (ShopConfigGroup.Reference itemRef in group.itemRefs)
            {
                CurrencyShopItem item = itemRef.item as CurrencyShopItem;
                if ((item != null) && (item.currency == _currency))
                {
                    if ((maxOffer == null) || (item.amount > maxOffer.amount))
                    {
                        maxOffer = item;
                    }
                    if (!offers.Contains(item))
                    {
                        offers.Add(item);
                    }
                }
            }
        }
        offers = offers.FindAll(delegate(CurrencyShopItem x) { return (x.amount >= _lack); }).OrderBy(delegate(CurrencyShopItem x) { return x.amount; }).ToList();
        if (offers.Count > 3)
        {
            offers.RemoveRange(3, offers.Count - 3);
        }

        Transform offer = Utils.FindTransform(transform, "Offer");
        Transform offer1 = Utils.FindTransform(transform, "Offer1");
        Transform offer2 = Utils.FindTransform(transform, "Offer2");
		Transform freeButton = Utils.FindTransform(transform, "GetFreeButton");
		
        // Slot positions are saved before any offer moves. f0 stays at zero without a free button.
        Vector3 o0 = offer.localPosition;
        Vector3 o1 = offer1.localPosition;
        Vector3 o2 = offer2.localPosition;
        Vector3 f0 = Vector3.zero;
		bool freeOffer = false;
		
		if (freeButton != null)
		{
			f0 = freeButton.localPosition;
			freeOffer = true;
		}
		
		// During the tutorial, the free button is hidden and treated as absent for layout, but
		// freeOffer stays true.
		if (Singleton.Tutorial.InProgress && freeButton != null)
		{
			freeButton.gameObject.SetActiveRecursively(false);
			freeButton = null;
		}

        _nearestOffer = (offers.Count > 0) ? offers.First() : maxOffer;
        LocalizationComponent desc = Utils.FindComponent<LocalizationComponent>(transform, "DoYouWant");
        desc.SetStringFormat(desc.Id, Utils.SplitWithCommas(Mathf.RoundToInt((float)_nearestOffer.amount)), _localizedCurrency);
        InitOffer(offer, _nearestOffer);

        // With zero or one covering pack, the main offer sits between the second and third slots,
        // or takes slot two with the free button in slot three. Zero still shows the largest pack.
        // With three packs, positions shift only when a free button existed but was hidden for the
        // tutorial.
        switch (offers.Count)
        {
            case 0:
            case 1:
                offer1.gameObject.SetActiveRecursively(false);
                offer2.gameObject.SetActiveRecursively(false);
				if (null == freeButton)
				{
					offer.localPosition = (o1 + o2) * 0.5f;
				}
				else
				{
					offer.localPosition = o1;
					freeButton.localPosition = o2;
				}
                break;
            case 2:
                InitOffer(offer1, offers[1]);
                offer2.gameObject.SetActiveRecursively(false);
				if (null == freeButton)
				{
					offer.localPosition = o1;
					offer1.localPosition = o2;
				}
				else
				{
					offer.localPosition = (o0 + o1) * 0.5f;
					offer1.localPosition = (o1 + o2) * 0.5f;
					freeButton.localPosition = (o2 + f0) * 0.5f;
				}
                break;
            case 3:
                InitOffer(offer1, offers[1]);
                InitOffer(offer2, offers[2]);
				if (null == freeButton && freeOffer == true)
				{
					offer.localPosition = (o0 + o1) * 0.5f;
					offer1.localPosition = (o1 + o2) * 0.5f;
					offer2.localPosition = (o2 + f0) * 0.5f;
				}
                break;
        }
    }

    /// <summary>
    /// Text and icon get the same x, textWidth minus half the combined width, e.g. text 80 and icon
    /// 20 give 80 - 50 = 30.
    /// </summary>
    private void InitOffer(Transform offer, CurrencyShopItem item)
    {
        LocalizationComponent ncurrency = Utils.FindComponent<LocalizationComponent>(offer, "NCurrency");
        int amount = Mathf.RoundToInt((float)item.amount);
        ncurrency.SetStringFormat(ncurrency.Id, Utils.SplitWithCommas(amount), string.Empty);

        // Destroy unneeded currency icon
        Transform icon;
        if (_isCurrencySoft)
        {
            // Removes the other currency's icon; both child paths must exist on each offer passed
            // in.
            Destroy(offer.FindChild("NCurrencyOffset/HardCurrencyIcon").gameObject);
            icon = offer.FindChild("NCurrencyOffset/SoftCurrencyIcon");
        }
        else
        {
            Destroy(offer.FindChild("NCurrencyOffset/SoftCurrencyIcon").gameObject);
            icon = offer.FindChild("NCurrencyOffset/HardCurrencyIcon");
        }

        // Calculate positions for currency/currency icon part
        SpriteText ncurrencyText = Utils.FindComponent<SpriteText>(offer, "NCurrency");
        float textWidth = ncurrencyText.TotalWidth;
        float iconWidth = icon.gameObject.GetComponent<PackedSprite>().width;
        float offset = textWidth - (textWidth + iconWidth) * 0.5f;
        Vector3 ncurrencyOffset = ncurrencyText.gameObject.transform.localPosition;
        ncurrencyOffset.x = offset;
        ncurrencyText.gameObject.transform.localPosition = ncurrencyOffset;
        ncurrencyOffset = icon.localPosition;
        ncurrencyOffset.x = offset;
        icon.localPosition = ncurrencyOffset;
		
		SpriteText bonus = Utils.FindComponent<SpriteText>( offer, "Bonus" );
		// Without a sale description, the bonus label is hidden, "YES" moves to the currency row's
		// old spot and the currency row takes the bonus spot.
		if( null != bonus && item.saleDescription.Equals( string.Empty ) == false )
		{
		    bonus.Text = Zenmetor.Localization.Strings.GetString(item.saleDescription);
		}
		else
		{
			if ( null != bonus )
			{
				bonus.gameObject.SetActiveRecursively(false);
			}
			
			Transform yessFT = offer.FindChild("YES");
			Transform ncurrencyOffsetFT = offer.FindChild("NCurrencyOffset");
			Transform bonusFT = offer.FindChild("Bonus");
			
			if ( null != yessFT && null != ncurrencyOffsetFT && null != bonusFT )
			{
				yessFT.localPosition = ncurrencyOffsetFT.localPosition;
				ncurrencyOffsetFT.localPosition = bonusFT.localPosition;
			}
		}
        BuyEquipEquippedHandler buyButton = Utils.FindComponent<BuyEquipEquippedHandler>(offer, "BuyButton");
        buyButton.Init(item);
		
		// In missions, the currency icon comes from the player's currency info looked up by the
		// pack's id.
		if( GUIUtils.IsInMission )
		{
			// Hard or soft icon goes in middle of price
			Player.CurrencyInfo currencyInfo = Singleton.Player.FindCurrencyInfo( item.id );
			GameObject iconGo = Utils.LoadAndInstantiateFromAssetBundles(currencyInfo.FullPrefab);
			iconGo.transform.parent = Utils.FindTransform(offer, "IconOffset");
			iconGo.transform.localPosition = Vector3.zero;
		}
    }
}
