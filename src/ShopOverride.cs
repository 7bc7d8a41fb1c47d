/*
 * Loads timed edits to shop items from the StoresOverride dynamic-content XML and writes them onto
 * a ShopConfig. Load has to run before Apply: it refills the list with one Override per override
 * element. Apply skips each override whose time window misses the current UTC time, finds its item
 * by id and copies over only its non-null fields: price, currency, badge and sale text for
 * inventory items, amount, badge and sale text for currency items, and visibility for group
 * references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class ShopOverride
{
    public const string CONFIG_NAME = "StoresOverride";

    public class Override
    {
        /// <summary>
        /// A closed interval from Start to Start + Length; GetCloseRange rejects an end before the
        /// start, so its ranges never have a negative Length.
        /// </summary>
        public class TimeRange
        {
            public DateTime Start { get; private set; }
            public TimeSpan Length { get; private set; }

            public DateTime End
            {
                get { return Start + Length; }
            }

            public TimeRange(DateTime start, TimeSpan length)
            {
                Start = start;
                Length = length;
            }

            public bool Intersects(TimeRange other)
            {
                // Both ends count: a range ending at 12:00 and one starting at 12:00 intersect.
                return Start <= other.End && other.Start <= End;
            }
        }

        public class Timing
        {
            public string strStart = string.Empty;
            public string strEnd = string.Empty;

            public DateTime End
            {
                get { return Parse(strEnd); }
            }

            /// <summary>
            /// A missing bound stays open as MinValue or MaxValue; an unparsable bound or an end
            /// earlier than the start gives null, which IsActive treats as inactive.
            /// </summary>
            public TimeRange GetCloseRange(DateTime now)
            {
                DateTime start = DateTime.MinValue;
                DateTime end = DateTime.MaxValue;
                if ((!string.IsNullOrEmpty(strStart) && !TryParse(strStart, out start)) || (!string.IsNullOrEmpty(strEnd) && !TryParse(strEnd, out end)) || end < start)
                {
                    return null;
                }
                return new TimeRange(start, end - start);
            }

            private static DateTime Parse(string value)
            {
                DateTime result;
                return TryParse(value, out result) ? result : DateTime.MinValue;
            }

            /// <summary>
            /// DateTime comparison ignores Kind, so a time written without an offset is compared as
            /// written against the UTC clock Apply uses.
            /// </summary>
            private static bool TryParse(string value, out DateTime result)
            {
                return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            }
        }

        public string itemId = string.Empty;
        /// <summary>
        /// A null field leaves the item's value unchanged in Apply.
        /// </summary>
        public int? price;
        public int? oldPrice;
        public int? amount;
        public string currency;
        public string badgeType;
        public string saleText;
        public bool? visible;
        public Timing timing;

        public Override(XmlNode node)
        {
            itemId = ShopConfigItem.ReadString(node, "itemId", string.Empty);
            price = ShopConfigItem.ReadNullableInt(node, "price");
            oldPrice = ShopConfigItem.ReadNullableInt(node, "oldPrice");
            amount = ShopConfigItem.ReadNullableInt(node, "amount");
            currency = ShopConfigItem.ReadString(node, "currency", null);
            badgeType = ShopConfigItem.ReadString(node, "badgeType", null);
            saleText = ShopConfigItem.ReadString(node, "saleText", null);
            visible = ShopConfigItem.ReadNullableBool(node, "visible");
            string start = ShopConfigItem.ReadString(node, "start", string.Empty);
            string end = ShopConfigItem.ReadString(node, "end", string.Empty);
            // Without either bound there is no Timing, and IsActive then treats the override as
            // always on.
            if (start.Length > 0 || end.Length > 0)
            {
                timing = new Timing();
                timing.strStart = start;
                timing.strEnd = end;
            }
        }

        public bool IsActive(DateTime now, out DateTime? end)
        {
            end = null;
            if (timing == null)
            {
                return true;
            }
            TimeRange range = timing.GetCloseRange(now);
            if (range == null || !range.Intersects(new TimeRange(now, TimeSpan.Zero)))
            {
                return false;
            }
            end = range.End;
            return true;
        }
    }

    public List<Override> overrides = new List<Override>();

    public void Load()
    {
        // Cleared first so a second Load replaces the list; a missing document or root element
        // leaves it empty.
        overrides.Clear();
        XmlDocument doc = Utils.LoadDynamicContentXmlDocument(CONFIG_NAME);
        XmlNode root = doc != null ? doc["storesOverride"] : null;
        if (root == null)
        {
            return;
        }
        foreach (XmlNode node in root.SelectNodes("override"))
        {
            overrides.Add(new Override(node));
        }
    }

    public void Apply(ShopConfig config)
    {
        DateTime now = Utils.GetCurrentUTCDateTime();
        // Overrides apply in list order, so for one item a later active override wins each field
        // it sets, and a later price takes the earlier override's price as its oldPrice.
        foreach (Override o in overrides)
        {
            DateTime? end;
            if (!o.IsActive(now, out end))
            {
                continue;
            }

            ShopConfigItem item = config.FindItemById(o.itemId);
            if (item == null)
            {
                Debug.LogWarning("Store override: unknown item " + o.itemId);
                continue;
            }
            // Set for every active override whose item is found, even one that changes no field;
            // null when the override has no timing.
            item.overrideEnd = end;

            InventoryShopItem inventoryItem = item as InventoryShopItem;
            if (inventoryItem != null)
            {
                if (o.price.HasValue)
                {
                    // Example: price 100 in the config and override price 80 with no oldPrice give
                    // oldPrice 100, price 80 and the sale flag.
                    inventoryItem.oldPrice = o.oldPrice.HasValue ? o.oldPrice.Value : inventoryItem.price;
                    // Taken before the override's currency is written below, so it keeps the
                    // currency the old price was in.
                    inventoryItem.oldCurrency = inventoryItem.currency;
                    inventoryItem.price = o.price.Value;
                    inventoryItem.isOnSale = true;
                }
                if (o.currency != null)
                {
                    inventoryItem.currency = o.currency;
                }
                if (o.badgeType != null)
                {
                    inventoryItem.badgeType = o.badgeType;
                }
                if (o.saleText != null)
                {
                    inventoryItem.saleText = o.saleText;
                }
            }

            CurrencyShopItem currencyItem = item as CurrencyShopItem;
            if (currencyItem != null)
            {
                if (o.amount.HasValue)
                {
                    currencyItem.amount = o.amount.Value;
                }
                if (o.badgeType != null)
                {
                    currencyItem.badgeType = o.badgeType;
                }
                if (o.saleText != null)
                {
                    currencyItem.saleDescription = o.saleText;
                }
            }

            // Visibility goes to every reference with this id in every group, not to the item
            // itself.
            if (o.visible.HasValue)
            {
                foreach (ShopConfigGroup group in config.rawGroups)
                {
                    foreach (ShopConfigGroup.Reference reference in group.rawItemRefs)
                    {
                        if (reference.itemId == o.itemId)
                        {
                            reference.visible = o.visible;
                        }
                    }
                }
            }
        }
    }
}
