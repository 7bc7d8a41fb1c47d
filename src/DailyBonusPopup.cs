/*
 * Shows the whole daily bonus table as a scroll list of plates, with the last day on a separate
 * fixed plate and today's reward icon and label beside it. DailyBonusManager.ShowPopUp
 * instantiates it and calls Init with a freshly loaded BonusesInfo in the same call. Start then
 * fills Description2 from the last-day values Init saved, so Init has to run before Unity calls
 * Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyBonusPopup : MonoBehaviour
{
	public UIScrollList		List;
	public UIButton 		OkButton;
	public SpriteText 		TitleText;
	public SpriteText 		Description1;
	public SpriteText 		Description2;
    public SpriteText       ColorPickerUsually;
    public SpriteText       ColorPickerToday;

    public GameObject       TodaysBonusIconOffset;
    public SpriteText       TodaysBonusText;
    public SpriteText       TodaysBonusNumber;

    public GameObject       LastDayPlatePosition;
    private DailyBonusManager.BonusesInfo _bonusesInfo;
	
    private string _lastDayItemName  = string.Empty;
    private string _lastDayNum       = string.Empty;
    private List<DailyBonusItemPlate> _items = new List<DailyBonusItemPlate>();

    /// <summary>
    /// Hides the prefab's own OK button.
    /// </summary>
    protected void Awake()
    {
    	OkButton.gameObject.SetActiveRecursively(false);
    }
    
    public void Init(DailyBonusManager.BonusesInfo bonusesInfo, int currentDay)
    {
        _bonusesInfo = bonusesInfo;

        _items.Clear();
        List.ClearList(false);

        GameObject go = Zenmetor.AssetBundles.AssetBundles.Load("Assets/GUI/Prefabs/DailyBonus/DailyBonusItemPlate.prefab") as GameObject;
        GameObject goinstance = null;
        DailyBonusItemPlate dip = null;

        // Same wrap-around as CheckToGetDailyBonus: with 7 days, currentDay 8 gives day 1 on the
        // alternate side.
        int day = (currentDay - 1) % _bonusesInfo._daysInfo.Count + 1;
        bool isAlternate = currentDay > _bonusesInfo._daysInfo.Count;

        // Every day but the last goes into the scroll list; each plate gets today's day and its
        // own number so it can pick its color.
        for (int i = 0; i < _bonusesInfo._daysInfo.Count - 1; i++)
        {
            goinstance = UnityEngine.Object.Instantiate(go) as GameObject;
            dip = goinstance.GetComponent<DailyBonusItemPlate>();
		    _items.Add(dip);
		    dip.Init(day, i + 1, _bonusesInfo.GetDayBonusInfo(i + 1, isAlternate).Value, ColorPickerUsually.Color, ColorPickerToday.Color);
		    AddListItem(dip.transform);
        }
        // Clamped so the target never passes the last index of the scroll list, which holds
        // Count-1 plates.
        int toscroll = day;
        if (toscroll > _bonusesInfo._daysInfo.Count - 2)
            toscroll = _bonusesInfo._daysInfo.Count - 2;
        List.ScrollToItem(toscroll, 0f);

        go = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/DailyBonus/DailyBonusItemPlateLastDay.prefab");
        goinstance = go;
        goinstance.transform.parent = transform;
        goinstance.transform.localPosition = LastDayPlatePosition.transform.localPosition;
        dip = goinstance.GetComponent<DailyBonusItemPlate>();
        _items.Add(dip);
        dip.Init(day,_bonusesInfo._daysInfo.Count,_bonusesInfo.GetDayBonusInfo(_bonusesInfo._daysInfo.Count, isAlternate).Value, ColorPickerToday.Color, ColorPickerToday.Color);

        // _localizationTextId already holds resolved text, or is empty.
        DailyBonusManager.OneBonusInfo info = _bonusesInfo.GetDayBonusInfo(_bonusesInfo._daysInfo.Count, isAlternate).Value;
        _lastDayItemName = info._localizationTextId;
        _lastDayNum = _bonusesInfo._daysInfo.Count.ToString();

        DailyBonusManager.OneBonusInfo oneBonusInfo = _bonusesInfo.GetDayBonusInfo(day,isAlternate).Value;
        go = Zenmetor.AssetBundles.AssetBundles.Load(oneBonusInfo._bigPrefab) as GameObject;
        GameObject goinst = UnityEngine.Object.Instantiate(go) as GameObject;
        goinst.transform.parent = TodaysBonusIconOffset.transform;
        goinst.transform.localPosition = Vector3.zero;
    	TodaysBonusNumber.Text = oneBonusInfo.GetCountText();

    	// The two SpriteText components only supply colors and are destroyed once those colors
    	// have been read.
    	UnityEngine.Object.Destroy(ColorPickerUsually);
    	UnityEngine.Object.Destroy(ColorPickerToday);
    }

    /// <summary>
    /// Fills the Description2 format with the last day's number and its label.
    /// </summary>
    void Start ()
	{
    	LocalizationComponent locComp = Description2.gameObject.GetComponent<LocalizationComponent>();
		locComp.SetStringFormat(locComp.Id,_lastDayNum,_lastDayItemName);
	}
    
    /// <summary>
    /// Wraps a plate in a new container object so the scroll list can measure it, then appends it
    /// at the end.
    /// </summary>
    private void AddListItem(Transform item)
	{
		GameObject container = new GameObject("element");
		UIListItemContainer uiItemListContainer = container.AddComponent<UIListItemContainer>();
		
		item.parent = uiItemListContainer.transform;
		item.localPosition = Vector3.zero;
		uiItemListContainer.FindOuterEdges();
		List.InsertItem(uiItemListContainer.gameObject.GetComponent(typeof(IUIListObject)) as IUIListObject, List.Count);
	}
}
