/*
 * Builds the store catalogue from the Stores dynamic-content XML. Load parses item elements into
 * typed ShopConfigItem subclasses chosen by element name, then builds groups whose references
 * point at those items, and finally applies a ShopOverride to the result. The groups property
 * returns only visible groups, while FindGroup and FindItemById search everything loaded.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ShopConfig
{
    public const string CONFIG_NAME = "Stores";

    public List<ShopConfigItem> items = new List<ShopConfigItem>();
    public List<ShopConfigGroup> rawGroups = new List<ShopConfigGroup>();

    public List<ShopConfigGroup> groups
    {
        // Builds a new filtered list on each read; hidden groups stay reachable through rawGroups
        // and FindGroup.
        get { return rawGroups.FindAll(g => g.visible); }
    }

    public ShopConfigGroup FindGroup(string id)
    {
        return rawGroups.Find(g => g.id == id);
    }

    public ShopConfigItem FindItemById(string id)
    {
        return items.Find(i => i.id == id);
    }

    public void Load()
    {
        // The lists are emptied first, so a reload replaces the content. If the XML is missing,
        // they stay empty and no override is applied.
        items.Clear();
        rawGroups.Clear();

        XmlDocument doc = Utils.LoadDynamicContentXmlDocument(CONFIG_NAME);
        XmlNode root = doc != null ? doc["stores"] : null;
        if (root == null)
        {
            Debug.LogError("Store: no stores config");
            return;
        }

        XmlNode itemsNode = root["items"];
        if (itemsNode != null)
        {
            foreach (XmlNode node in itemsNode.ChildNodes)
            {
                // Comments and text between item elements are skipped.
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                ShopConfigItem item = CreateItem(node.Name);
                if (item == null)
                {
                    Debug.LogWarning("Store: unknown item kind " + node.Name);
                    continue;
                }
                item.Load(node);
                // Items that fail to resolve their game object are logged and left out, so groups
                // later see them as missing.
                if (!item.IsResolved())
                {
                    Debug.LogWarning("Store: item " + item.id + " refers to missing game object " + ShopConfigItem.ReadString(node, "gameId", string.Empty));
                    continue;
                }
                items.Add(item);
            }
        }

        // Groups are read after items because LoadGroup resolves each reference with FindItemById.
        XmlNode groupsNode = root["groups"];
        if (groupsNode != null)
        {
            foreach (XmlNode node in groupsNode.SelectNodes("group"))
            {
                rawGroups.Add(LoadGroup(node));
            }
        }

        ShopOverride shopOverride = new ShopOverride();
        shopOverride.Load();
        shopOverride.Apply(this);
    }

    private ShopConfigGroup LoadGroup(XmlNode node)
    {
        ShopConfigGroup group = new ShopConfigGroup();
        group.id = ShopConfigItem.ReadString(node, "id", string.Empty);
        group.nameId = ShopConfigItem.ReadString(node, "nameId", group.id);
        group.prefab = ShopConfigItem.ReadString(node, "prefab", "Assets/GUI/Prefabs/Store/GroupButton.prefab");
        group.visible = ShopConfigItem.ReadBool(node, "visible", true);

        int index = 0;
        foreach (XmlNode refNode in node.SelectNodes("item"))
        {
            ShopConfigGroup.Reference reference = new ShopConfigGroup.Reference();
            reference.itemId = ShopConfigItem.ReadString(refNode, "itemId", string.Empty);
            // A missing id becomes groupId_itemId, such as weapons_ak. A missing order becomes the
            // reference's position, so the third item gets order 2.
            reference.id = ShopConfigItem.ReadString(refNode, "id", group.id + "_" + reference.itemId);
            reference.order = ShopConfigItem.ReadInt(refNode, "order", index);
            // Null means the config leaves this reference's visibility unset.
            reference.visible = ShopConfigItem.ReadNullableBool(refNode, "visible");
            reference.item = FindItemById(reference.itemId);
            // Unresolved references are still kept with a null item and are filtered out later by
            // ShopConfigGroup.itemRefs.
            if (reference.item == null)
            {
                Debug.LogWarning("Store: group " + group.id + " refers to missing item " + reference.itemId);
            }
            group.rawItemRefs.Add(reference);
            ++index;
        }
        return group;
    }

    private static ShopConfigItem CreateItem(string kind)
    {
        switch (kind)
        {
            case "weapon":
                return new WeaponShopItem();
            case "scope":
                return new ScopeShopItem();
            case "silencer":
                return new SilencerShopItem();
            case "magazine":
                return new MagazineShopItem();
            case "melee":
                return new MeleeWeaponItem();
            case "armor":
                return new ArmorShopItem();
            case "grenade":
                return new GrenadeShopItem();
            case "knives":
                return new ThrowingKnifeShopItem();
            case "medkits":
                return new MedkitShopItem();
            case "reactix":
                return new ReactixShopItem();
            case "bundle":
                return new BundleShopItem();
            case "currency":
                return new CurrencyShopItem();
            case "direct":
                return new DirectShopItem();
        }
        return null;
    }
}
