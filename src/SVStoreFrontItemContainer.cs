/*
 * Lays out store item plates in a horizontal row under a lazily created Content child and scrolls
 * that row. Fill replaces all plates with one per config item. ScrollToItem shifts Content so the
 * chosen plate sits at the container's origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class SVStoreFrontItemContainer : MonoBehaviour
{
    public const string PLATE_PREFAB = "Assets/GUI/Prefabs/Store/ItemPlates/StoreItemPlate.prefab";

    public float PlateSpacing = 160f;

    private readonly List<InventoryStoreFrontItemPlate> _plates = new List<InventoryStoreFrontItemPlate>();
    private Transform _content;

    public List<InventoryStoreFrontItemPlate> Plates
    {
        get { return _plates; }
    }

    private Transform Content
    {
        get
        {
            if (_content == null)
            {
                _content = new GameObject("Content").transform;
                _content.parent = transform;
                _content.localPosition = Vector3.zero;
            }
            return _content;
        }
    }

    public void Clear()
    {
        foreach (InventoryStoreFrontItemPlate plate in _plates)
        {
            if (plate != null)
            {
                // Unity defers Destroy to the end of the frame, so detaching first takes the plate
                // out of the hierarchy at once.
                plate.transform.parent = null;
                Destroy(plate.gameObject);
            }
        }
        _plates.Clear();
        // Resets scrolling so a refilled row starts at its first plate.
        Content.localPosition = Vector3.zero;
    }

    public void Fill(IEnumerable<ShopConfigItem> items)
    {
        Clear();
        foreach (ShopConfigItem item in items)
        {
            GameObject plateObject = Utils.LoadAndInstantiateFromAssetBundles(PLATE_PREFAB);
            if (plateObject == null)
            {
                continue;
            }
            InventoryStoreFrontItemPlate plate = plateObject.GetComponent<InventoryStoreFrontItemPlate>();
            if (plate == null)
            {
                plate = plateObject.AddComponent<InventoryStoreFrontItemPlate>();
            }
            plateObject.transform.parent = Content;
            // Position uses the count of plates already added, so skipped items leave no gap. The
            // third plate placed lands at x = 2 * 160 = 320 with the default spacing.
            plateObject.transform.localPosition = new Vector3(_plates.Count * PlateSpacing, 0f, 0f);
            plate.Init(item, true, false);
            _plates.Add(plate);
        }
    }

    public void ScrollToItem(InventoryStoreFrontItemPlate plate)
    {
        int index = _plates.IndexOf(plate);
        if (index < 0)
        {
            return;
        }
        Vector3 position = Content.localPosition;
        // Index 2 moves Content to x = -320, which brings that plate's x of 320 back to 0.
        position.x = -index * PlateSpacing;
        Content.localPosition = position;
    }
}
