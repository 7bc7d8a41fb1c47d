/*
 * Lays out the current challenges on this object's child tiles and tracks which tile is selected.
 * Killing-spree challenges take the last slot and the others fill the slots from 0 in list order.
 * Tiles left without a challenge are deactivated. Tapping a tile deselects the previous one and
 * notifies the registered listeners through the ActiveItem setter. OnDisable unhooks the tile and
 * challenge delegates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeContainer : MonoBehaviour
{
  #region DELEGATES
  Action<Challenge> _onActiveChallengeChanged;

  public void AddActiveChallengeChangedAction(Action<Challenge> action)
  {
    _onActiveChallengeChanged += action;
  }

  public void RemoveActiveChallengeChangedAction(Action<Challenge> action)
  {
    _onActiveChallengeChanged -= action;
  }

  #endregion

  List<ChallengeItem> _challengeItems = new List<ChallengeItem>();
  ChallengeItem _activeItem;
  /// <summary>
  /// The setter does nothing at all while no listener is registered. Setting null notifies
  /// listeners with null, even if nothing was selected. Setting the same item again sends no
  /// notification.
  /// </summary>
  ChallengeItem ActiveItem
  {
    get 
    {
      return _activeItem;
    }
    set
    {
      if (null == _onActiveChallengeChanged)
        return;
      if (value == null)
        _onActiveChallengeChanged(null);
      if (_activeItem == value)
        return;
      _activeItem = value;
      if (_activeItem != null)
        _onActiveChallengeChanged(_activeItem.Challenge);
    }
  }

  bool _needAutoselect = false;
  public bool NeedAutoselect
  {
    get
    {
        return _needAutoselect;
    }
    set
    {
        _needAutoselect = value;
    }
  }

  public void Start()
  {
    ActiveItem = null;
    _challengeItems.Clear();

    /////////// Filling challenges array

    for (int i = 0; i < ChallengeManager.TOTAL_CHALLENGES_COUNT; i++)
    {
      // Filled with nulls first so AddChallenge can store items by slot index in any order.
      _challengeItems.Add(null);
    }

    List<int> usedTilesIndexes = CreateChallengeList();

    /////////// Deactivating unused tiles

    for (int i = 0; i < ChallengeManager.TOTAL_CHALLENGES_COUNT; i ++)
    {
      if (usedTilesIndexes.Contains(i))
        continue;

      // Assumes child i is the tile for slot i and that there are at least TOTAL_CHALLENGES_COUNT
      // children.
      transform.GetChild(i).gameObject.SetActiveRecursively(false); // disabling/deactivating reserved tiles
    }

    // Set only after the list is built, so autoselect during this Start depends on the value the
    // flag already held.
    NeedAutoselect = true;
  }
  List<int> CreateChallengeList()
  {
    List<Challenge> currentChallenges = Singleton.Challenges.GetCurrentChallenges();
    List<string> newChallenges = ChallengesScreen.GetNewChallenges();

    int currentIndexNotKS = 0;
    List<int> usedSlotIndexes = new List<int>();

    foreach (Challenge challenge in currentChallenges)
    {
      if (challenge.State == Challenge.EState.INACTIVE)
        continue;

      // Worked example with TOTAL_CHALLENGES_COUNT 5 and non-inactive challenges [A, KS, B]: A
      // goes to slot 0, KS to slot 4 and B to slot 1. The used slots are [0, 4, 1], and Start
      // deactivates slots 2 and 3.
      int slotIndex = challenge.IsKillingSpree? ChallengeManager.TOTAL_CHALLENGES_COUNT - 1 : currentIndexNotKS;

      AddChallenge (challenge, newChallenges.Contains(challenge.Id), slotIndex);
      usedSlotIndexes.Add(slotIndex);

      if (!challenge.IsKillingSpree)
       currentIndexNotKS ++;
    }

    return usedSlotIndexes;
  }
  void AddChallenge(Challenge challenge, bool IsNew, int challengeIndex)
  {
    GameObject obj = transform.GetChild(challengeIndex).gameObject;
    
    challenge.AddCompletedAction(OnChallengeCompleted);
    
    ChallengeItem item = obj.GetComponent<ChallengeItem>();
    
    item.Init(challenge, IsNew);
    item.AddChallengeItemButtonTappedAction(OnChallengeButtonTapped);
    
    _challengeItems[challengeIndex] = item;
    
    item.SetSelected(false);

    // Selects at most one tile: the first ACTIVE challenge added while nothing is selected and
    // autoselect is on.
    if (null == ActiveItem && 
        challenge.State == Challenge.EState.ACTIVE &&
        _needAutoselect)
    {
      ActiveItem = item;
      ActiveItem.SetSelected(true);
    }
  }
  void OnChallengeButtonTapped (ChallengeItem item)
  {
    if (null != ActiveItem)
      ActiveItem.SetSelected(false);
    
    item.SetSelected(true);
    ActiveItem = item;
  }
  /// <summary>
  /// Clears every state-changed handler on these challenges, including handlers that other objects
  /// registered, not just this container's own.
  /// </summary>
  void RemoveChallengeDelegates()
  {
   foreach (ChallengeItem item in _challengeItems)
    {
        if (null == item) continue;
        
        item.EraseChallengeItemButtonTappedActions();
        item.Challenge.RemoveCompletedAction(OnChallengeCompleted);
        item.Challenge.EraseStateChangedActions();
    }

    List<Challenge> currentChallenges = Singleton.Challenges.GetCurrentChallenges();
    
    foreach (Challenge challenge in currentChallenges)
    {
        if (null == challenge) continue;
        
      challenge.RemoveCompletedAction(OnChallengeCompleted);
      challenge.EraseStateChangedActions();
    }    
  }
  void OnChallengeCompleted (Challenge challenge)
  {
  }
  
  public void OnDisable()
  {
    RemoveChallengeDelegates();
  }
  private void Reinit()
  {
     RemoveChallengeDelegates();
     
     Start();
  }
  /// <summary>
  /// Refreshes the NEW and killing-spree stamps on each filled tile without rebuilding the list.
  /// </summary>
  public void OnShow()
  {     
     List<string> newChallenges = ChallengesScreen.GetNewChallenges();
     foreach (ChallengeItem item in _challengeItems)
     {
        if (null == item) continue;

        item.ReinitStampNEW(newChallenges.Contains(item.Challenge.Id));
        item.ReinitStampKS();
     }
  }
}
