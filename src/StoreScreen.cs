/*
 * Store screen that shows the items of one shop group at a time and can open scrolled to a given
 * item. Init picks the group, either directly or by finding a group that references the item.
 * SelectGroup refreshes the item container only while the screen is shown, because OnShow
 * refreshes anyway. OnShow also creates or toggles a button per raw group, and OnHide clears the
 * container and resets the state kept for one visit.
 */
using UnityEngine;
using Zenmetor.Localization;

public class StoreScreen : ScreenBase
{
    private string _selectedGroupId;
    private InventoryShopItem _selectedItem;
    private bool _comboRequested = true;
    private CK2DVStoreFrontItemContainer _container;
    private Transform _groupButtons;

    public string PreviousScreenName { get; set; }
    public bool WasAddTapped { get; set; }

    public override string Name
    {
        get { return Strings.GetString("STORE"); }
    }

    public override BottomType Bottom
    {
        get { return BottomType.HEAVY; }
    }

    private void Awake()
    {
        PreviousScreenName = string.Empty;
        // An existing child container is reused, and one is created only if none is found.
        _container = GetComponentInChildren<CK2DVStoreFrontItemContainer>();
        if (_container == null)
        {
            GameObject containerObject = new GameObject("ItemContainer");
            containerObject.transform.parent = transform;
            containerObject.transform.localPosition = Vector3.zero;
            _container = containerObject.AddComponent<CK2DVStoreFrontItemContainer>();
        }
        _groupButtons = new GameObject("GroupButtons").transform;
        _groupButtons.parent = transform;
        _groupButtons.localPosition = Vector3.zero;
    }

    public string GetSelectedGroupId()
    {
        return _selectedGroupId ?? string.Empty;
    }

    public void Init(string groupId)
    {
        _selectedItem = null;
        SelectGroup(groupId);
    }

    public void Init(InventoryShopItem item)
    {
        _selectedItem = item;
        string groupId = FindGroupOf(item);
        // For an item found in no group, the current group is kept. If that is null too,
        // SelectGroup leaves the selection unchanged.
        SelectGroup(groupId ?? _selectedGroupId);
    }

    public void RequestCombo(bool request)
    {
        _comboRequested = request;
    }

    public void SelectGroup(string groupId)
    {
        // A null id is ignored, so the current group stays selected.
        if (groupId == null)
        {
            return;
        }
        _selectedGroupId = groupId;
        Analytics.LogStoreFilterSelected(groupId);
        if (IsShown)
        {
            Refresh();
        }
    }

    private static string FindGroupOf(InventoryShopItem item)
    {
        if (item == null || Singleton.ShopConfig == null)
        {
            return null;
        }
        // The configured groups are searched before the raw groups, and the first group whose
        // references contain the item id wins.
        foreach (ShopConfigGroup group in Singleton.ShopConfig.groups)
        {
            if (group.rawItemRefs != null && group.rawItemRefs.Exists(r => r.itemId == item.id))
            {
                return group.id;
            }
        }
        ShopConfigGroup raw = Singleton.ShopConfig.rawGroups.Find(g => g.rawItemRefs != null && g.rawItemRefs.Exists(r => r.itemId == item.id));
        return raw != null ? raw.id : null;
    }

    private void Refresh()
    {
        // With no group selected, the first group other than gifts becomes the default. If there
        // is none, the container receives the empty or null id.
        if (string.IsNullOrEmpty(_selectedGroupId) && Singleton.ShopConfig != null)
        {
            ShopConfigGroup first = Singleton.ShopConfig.groups.Find(g => g.id != "gifts");
            if (first != null)
            {
                _selectedGroupId = first.id;
            }
        }
        _container.GroupId = _selectedGroupId;
        _container.UpdateGroup();

        if (_selectedItem != null)
        {
            // Plates are matched by reference to the selected item. If no plate holds it, the
            // container is not scrolled.
            InventoryStoreFrontItemPlate plate = _container.Plates.Find(p => p.Item == _selectedItem);
            if (plate != null)
            {
                _container.ScrollToItem(plate);
            }
        }
    }

    private void UpdateGroupButtons()
    {
        foreach (ShopConfigGroup group in Singleton.ShopConfig.rawGroups)
        {
            // Buttons are found by child name equal to the group id. A button is created only for
            // a visible group, and existing buttons are shown or hidden as visibility changes.
            Transform button = _groupButtons.Find(group.id);
            if (button == null && group.visible)
            {
                button = GUIUtils.CreateGroupButton(group, _groupButtons, () => SelectGroup(group.id));
            }
            if (button != null)
            {
                button.gameObject.SetActive(group.visible);
            }
        }
    }

    protected override void OnShow()
    {
        UpdateGroupButtons();
        Refresh();
    }

    protected override void OnHide()
    {
        // Everything chosen for this visit is cleared, so the next Init starts fresh.
        _container.Clear();
        _selectedItem = null;
        _comboRequested = true;
        WasAddTapped = false;
    }
}
