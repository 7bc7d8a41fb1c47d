/*
 * Tracks the player's star total and rank in a club whose ranks and reward offers are read from
 * the FrequentKillerClub XML. Awake parses the config first, then restores the saved stars and
 * rank, because RecalculateRank needs the parsed rank list. AddStars raises the saved total, the
 * normalized total used for rank checks, and a count of newly added stars. It then calls
 * TryToReward, which can advance one rank and grant that rank's credits. Rank index, stars and
 * rewards all refer to the order of rank tags in the XML.
 */
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class FrequentKillerClub : MonoBehaviour
{
    private class Rank
    {
        public string name;
        public int starsNeeded;
        public int rewardCredits;
        public string iconPath;
    };

    private int _starsCount;
    /// <summary>
    /// Star count used by the rank and progress methods. It starts as a copy of StarsCount on load
    /// and grows with it in AddStars.
    /// </summary>
    private int _normalizedStartsCount;
    private int _currentRank;
    private List<Rank> _ranks = new List<Rank>();
    /// <summary>
    /// Stars added since the last call to GetAndClearAddedStartCount.
    /// </summary>
    private int _addedStarsCount;

    private List<string> _offers = new List<string>();

    /// <summary>
    /// Both fields are reset to -1 in Awake and are not assigned anywhere else in this class.
    /// </summary>
    public int RankBeforeGameplay;
    public int StarsCountBeforeGameplay;

    public int StarsCount
    {
        get
        {
            return _starsCount;
        }
        private set
        {
            _starsCount = value;

            StorageManagerCached.WriteCached("FKC.StarsCount", _starsCount);
        }
    }

    public int LastReward { get; private set; }

    /// <summary>
    /// True only when the current index is the final entry of _ranks. An empty list gives false.
    /// </summary>
    public bool IsLastRank
    {
        get
        {
            return 1 == _ranks.Count - _currentRank;
        }
    }

    /// <summary>
    /// Returns the threshold of the final rank in XML order, so it throws if no ranks were parsed.
    /// </summary>
    public int MaxStarsCount
    {
        get
        {
            return _ranks[_ranks.Count - 1].starsNeeded;
        }
    }
    public int GetNormalizedStarsCount() {
        return _normalizedStartsCount;
    }

    public static string GetRankName(XmlNode node)
    {
        return XmlHelper.GetStringAttribute(node, "name");
    }

    /// <summary>
    /// Ranks are appended in document order, so their list index is the rank number used by every
    /// other method. Offers keep only their storeId, which GetOffer later resolves against the shop
    /// config.
    /// </summary>
    private void ParseConfig()
    {
        XmlDocument doc = Utils.LoadXMLConfigFromAssetBundleAsXML("FrequentKillerClub");
        XmlNode fkcNode = doc["fkc"];

		XmlNode ranksNode = fkcNode["ranks"];
        XmlNodeList ranksList = ranksNode.SelectNodes("rank");

        foreach (XmlNode rankNode in ranksList)
        {
            Rank rank = new Rank();
            // The name is localized here, whereas the static GetRankName returns the raw attribute
            // without localizing it.
            rank.name = Zenmetor.Localization.Strings.GetString(XmlHelper.GetStringAttribute(rankNode, "name"));
            rank.starsNeeded = XmlHelper.GetIntAttribute(rankNode, "starsNeeded");
            rank.rewardCredits = XmlHelper.GetIntAttribute(rankNode, "creditsReward");
            rank.iconPath = XmlHelper.GetStringAttribute(rankNode, "icon");

            _ranks.Add(rank);
        }

		XmlNode rewards = fkcNode["rewards"];
        XmlNodeList rewardsList = rewards.SelectNodes("reward");

        foreach (XmlNode rewardNode in rewardsList)
        {
            string rewardId = XmlHelper.GetStringAttribute (rewardNode, "storeId");
            _offers.Add(rewardId);
        }
    }

    public int GetRemainingStarsForNextRank()
    {
        return GetStarsForNextRank() - _normalizedStartsCount;
    }

    /// <summary>
    /// Out-of-range rank numbers give 0 credits instead of throwing.
    /// </summary>
    public int GetRewardForRankNumber(int rank)
    {
        if (rank < 0 || rank >= _ranks.Count)
            return 0;

        return _ranks[rank].rewardCredits;
    }

    public int GetRewardForThisRank()
    {
        return _ranks[_currentRank].rewardCredits;
    }

    /// <summary>
    /// On the last rank there is no next rank, so it falls back to the current rank's value;
    /// GetStarsForNextRank does the same.
    /// </summary>
    public int GetRewardForNextRank()
    {
        int nextRank = _currentRank + 1;
        if (nextRank >= _ranks.Count)
            nextRank = _currentRank;

        return _ranks[nextRank].rewardCredits;
    }

    public int GetStarsForNextRank()
    {
        int nextRank = _currentRank + 1;
        if (nextRank >= _ranks.Count)
            nextRank = _currentRank;

        return _ranks[nextRank].starsNeeded;
    }

    /// <summary>
    /// On the last rank this returns the previous rank's threshold rather than its own, and
    /// GetStarsOnThisRank measures from that value.
    /// </summary>
    public int GetStarsForThisRank()
    {
        if (IsLastRank)
            return _ranks[_currentRank-1].starsNeeded;

        return _ranks[_currentRank].starsNeeded;
    }

    /// <summary>
    /// Rank 0 has no previous rank, so this returns 0.
    /// </summary>
    public int GetStarsForPreviousRank()
    {
        if (0 == _currentRank)
        {
            return 0;
        }

        return _ranks[_currentRank - 1].starsNeeded;
    }

    public int GetStarsOnThisRank()
    {
        return GetNormalizedStarsCount() - GetStarsForThisRank() ;
    }

    /// <summary>
    /// For example, with thresholds 0, 10 and 25, rank 1 and 18 normalized stars: the total needed
    /// is 25 - 10 = 15, the stars on this rank are 18 - 10 = 8, so 7 stars are still needed. On the
    /// last rank both methods return 0.
    /// </summary>
    public int GetNeedStarsForNextRank() 
    {
        return IsLastRank ? 0 : GetTotalNeedStarsForNextRank() - GetStarsOnThisRank();
    }

    public int GetTotalNeedStarsForNextRank()
    {
        return IsLastRank ? 0 : GetStarsForNextRank() - GetStarsForThisRank();
    }

    /// <summary>
    /// The setter of StarsCount saves the new total right away. TryToReward moves up at most one
    /// rank per call. For example, with thresholds 0, 10 and 25, adding 30 stars at rank 0 reaches
    /// only rank 1.
    /// </summary>
    public void AddStars(int count)
    {
        StarsCount += count;
        _normalizedStartsCount += count;
        _addedStarsCount += count;

        TryToReward();
        NormalizeStarsCount();
    }

    /// <summary>
    /// Returns the stars gathered since the previous call, then resets the count so each star is
    /// reported once.
    /// </summary>
    public int GetAndClearAddedStartCount()
    {
        int result = _addedStarsCount;
        _addedStarsCount = 0;

        return result;
    }

    /// <summary>
    /// Picks the last rank in list order whose threshold is at or below StarsCount. For example,
    /// thresholds 0, 10 and 25 with 12 stars give rank 1.
    /// </summary>
    private int RecalculateRank()
    {
        int minRank = _currentRank;

        _currentRank = 0;
        for (int i = 0; i < _ranks.Count; ++i)
        {
            if (_ranks[i].starsNeeded <= StarsCount)
            {
                _currentRank = i;
            }
        }


        // A saved rank higher than the computed one is kept, and the star total is raised to that
        // rank's threshold. This assigns _starsCount directly, so the new value is not written to
        // storage.
        if (minRank > _currentRank)
        {
            _currentRank = minRank;
            _starsCount = GetStarsForThisRank();
        }

        return _currentRank;
    }

    /// <summary>
    /// Restores the saved stars and rank, with 0 when nothing is stored, then reconciles them
    /// through RecalculateRank and copies the result into the normalized count.
    /// </summary>
    private void LoadSave()
    {
        _starsCount = StorageHelper.ReadInt("FKC.StarsCount", 0);
        _currentRank = StorageHelper.ReadInt("FKC.CurrentRank", 0);

        _currentRank = RecalculateRank();

        _normalizedStartsCount = StarsCount;
        NormalizeStarsCount();
    }

    /// <summary>
    /// ParseConfig must run before LoadSave, because recalculating the rank reads thresholds from
    /// _ranks.
    /// </summary>
    public void Awake()
    {
        StarsCountBeforeGameplay = -1;
        RankBeforeGameplay = -1;

        ParseConfig();
        LoadSave();
    }

    public int GetCurrentRank()
    {
        return _currentRank;
    }

    public string GetCurrentRankName()
    {
        return _ranks[_currentRank].name;
    }

    public string GetNameForRankNumber(int rank)
    {
        if (rank < 0 || rank >= _ranks.Count)
            return string.Empty;

        return _ranks[rank].name;
    }

    public string GetIconPathForRankNumber(int rank)
    {
        if (rank < 0 || rank >= _ranks.Count)
            return string.Empty;
    
        return _ranks[rank].iconPath;
    }

    public string GetCurrentRankIconPath()
    {
        return _ranks[_currentRank].iconPath;
    }

    /// <summary>
    /// Collects the configured offers that can currently be bought and returns one of them at
    /// random. Random.Range with int bounds excludes the maximum, so every index from 0 to Count-1
    /// can be picked. Returns null when no offer is available.
    /// </summary>
    public InventoryShopItem GetOffer()
    {
        List<InventoryShopItem> offers = new List<InventoryShopItem> ();
        foreach (string offerId in _offers)
        {
            InventoryShopItem offer = GetInventoryItemById (offerId);
            if (offer.IsAvailableForPurchase ()) {
                offers.Add (offer);
            }
        }

        if (offers.Count == 0) {
            return null;
        }

        int randomIndex = Random.Range (0, offers.Count);
        return offers [randomIndex];
    }

    /// <summary>
    /// Scans every shop group, skipping groups without item references and entries that are not
    /// InventoryShopItem. The first item whose id matches is returned, and null is returned when
    /// none matches.
    /// </summary>
    private InventoryShopItem GetInventoryItemById(string id)
    {
        foreach (ShopConfigGroup group in Singleton.ShopConfig.groups)
        {
            if (group.itemRefs == null) {
                continue;
            }

            foreach (ShopConfigGroup.Reference item in group.itemRefs) {
                InventoryShopItem cast = item.item as InventoryShopItem;

                if (cast == null) {
                    continue;
                } else if (cast.id == id) {
                    return cast;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Advances one rank when the normalized stars reach the next threshold. It then saves the new
    /// rank, credits that rank's reward, reports to analytics and records the amount in LastReward.
    /// </summary>
    private void TryToReward()
    {
        if (IsLastRank)
            return;

        if (_normalizedStartsCount < GetStarsForNextRank())
            return;

        _currentRank += 1;

        if (_currentRank >= _ranks.Count)
        {
            _currentRank -= 1;
        }

        int reward = _ranks[_currentRank].rewardCredits;

        StorageManagerCached.WriteCached("FKC.CurrentRank", _currentRank);

        Singleton.Player.AddHardCurrency(
            reward,
            Player.CurrencySource.FrequentKillerClub,
            "CREDIT_IN_GAME_AWARD",
            "Killer Club " + _currentRank,
            null);

        Analytics.ChallengeCardRedeemed();

        LastReward = reward;
    }

    private void NormalizeStarsCount()
    {
    }
}
