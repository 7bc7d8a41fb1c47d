/*
 * Loads regular and kill-spree ("ks") challenges from the "Challenges" XML, restores the saved
 * list of active challenge ids, and tops active challenges up to a fixed per-difficulty quota.
 * Init must run first: it parses the XML, then LoadSave, then starts challenges until the active
 * count reaches TOTAL_CHALLENGES_COUNT. When an active challenge completes, OnChallengeComplete
 * removes it, picks a replacement through GetNextChallengeToAdd and adds it with a cooldown.
 * _activeChallenges is the shared state, and each change to it is followed by
 * SaveActiveChallenges, which sorts it and stores its ids.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ChallengeManager : MonoBehaviour
{
	private System.Action<Challenge> _onChallengeCompleted = null;
	
	private GameObject _challengesObj;
	
	private List<Challenge> _challenges;
	private List<Challenge> _ksChallenges;
	
	// save-state
    private List<Challenge> _activeChallenges;
	
	/// <summary>
	/// Quota of regular active challenges per difficulty when no ks challenge is active or still
	/// available; its values sum to 5, which is what TOTAL_CHALLENGES_COUNT returns.
	/// </summary>
	private static Dictionary<Challenge.EDifficulty, int> CHALLENGES_COUNT = new Dictionary<Challenge.EDifficulty, int>()
	{
		{Challenge.EDifficulty.EASY, 2},
		{Challenge.EDifficulty.VETERAN, 2},
		{Challenge.EDifficulty.ELITE, 1},
	};
	
	/// <summary>
	/// Quota used while a ks challenge is active or still available: one VETERAN slot is given up,
	/// so one ks plus 2 + 1 + 1 regular challenges still make 5.
	/// </summary>
	private static Dictionary<Challenge.EDifficulty, int> CHALLENGES_COUNT_WITH_KS = new Dictionary<Challenge.EDifficulty, int>()
	{
		{Challenge.EDifficulty.EASY, 2},
		{Challenge.EDifficulty.VETERAN, 1},
		{Challenge.EDifficulty.ELITE, 1},
	};
	
	public void AddChallengeCompletedAction(System.Action<Challenge> action)
	{
		_onChallengeCompleted += action;
	}
	
	public void RemoveChallengeCompletedAction(System.Action<Challenge> action)
	{
		_onChallengeCompleted -= action;
	}
	
	/// <summary>
	/// Sums CHALLENGES_COUNT over every EDifficulty value (2 + 2 + 1 = 5), so an enum member
	/// without an entry in that dictionary would throw KeyNotFoundException here.
	/// </summary>
	public static int TOTAL_CHALLENGES_COUNT
	{
		get
		{
			int count = 0;
			
			foreach (int value in Enum.GetValues(typeof(Challenge.EDifficulty)))
			{
				count += CHALLENGES_COUNT[(Challenge.EDifficulty)value];
			}
			
			return count;
		}
	}
	
	public static ChallengeManager Create()
	{
		var GO = new GameObject("ChallengeManager");
		return GO.AddComponent<ChallengeManager>();
	}
	
	/// <summary>
	/// Returns the first never-started challenge of the requested difficulty; if none is left it
	/// falls back in a fixed order: EASY tries VETERAN then ELITE, VETERAN tries ELITE then EASY,
	/// ELITE tries VETERAN then EASY, and null means every difficulty is exhausted.
	/// </summary>
	private Challenge GetNextChallenge(Challenge.EDifficulty difficulty)
	{
		Challenge challenge = GetFirstUncompletedChallenge(difficulty);
		
		if (challenge != null)
		{
			return challenge;
		}
		
		// iterating through difficulties
		Challenge easyChallenge = GetFirstUncompletedChallenge(Challenge.EDifficulty.EASY);
		Challenge veteranChallenge = GetFirstUncompletedChallenge(Challenge.EDifficulty.VETERAN);
		Challenge eliteChallenge = GetFirstUncompletedChallenge(Challenge.EDifficulty.ELITE);
		
		switch(difficulty)
		{
		case Challenge.EDifficulty.EASY:
			return veteranChallenge == null ? eliteChallenge : veteranChallenge;
		case Challenge.EDifficulty.VETERAN:
			return eliteChallenge == null ? easyChallenge : eliteChallenge;
		case Challenge.EDifficulty.ELITE:
			return veteranChallenge == null ? easyChallenge : veteranChallenge;
		}
		
		return null;
	}
	
	/// <summary>
	/// True when a ks challenge is active or an uncompleted, inactive one remains in the ks pool.
	/// </summary>
	private bool CanKSChallengeBeShowed()
	{
		return IsThereActiveKSChallenge() || GetFirstUncompletedKSChallenge() != null;
	}
	
	private void StartInitialChallenges()
	{
		// Fills only the missing slots: with 2 challenges restored from the save, 5 - 2 = 3 are
		// added, and AddNewChallenge skips nulls when the pools run out, so fewer may be added.
		int startingValue = TOTAL_CHALLENGES_COUNT - _activeChallenges.Count;
		for (int i = 0; i < startingValue; i++)
		{
			AddNewChallenge(GetNextChallengeToAdd(), null);
		}
		
		SaveActiveChallenges();
	}
	
	/// <summary>
	/// An available ks challenge takes priority only while none is active; otherwise the first
	/// difficulty whose regular count is under its quota is chosen.
	/// </summary>
	private Challenge GetNextChallengeToAdd()
	{
		Challenge ksChallenge = GetFirstUncompletedKSChallenge();
		bool isThereActiveKSChallenge = IsThereActiveKSChallenge();
		
		// If nothing in progress and KSChallenge is available - return it
		if (!isThereActiveKSChallenge && ksChallenge != null)
		{
			return ksChallenge;
		}
		
		// Otherwise pick from dicionaries
		Dictionary<Challenge.EDifficulty, int> dictionary = isThereActiveKSChallenge || ksChallenge != null
														  ? CHALLENGES_COUNT_WITH_KS
														  : CHALLENGES_COUNT;
		foreach(var entry in dictionary)
		{
			if (GetCurrentChallengesCount(entry.Key) < entry.Value)
			{
				return GetNextChallenge(entry.Key);
			}
		}
		
		// Fallback
		return GetNextChallenge(Challenge.EDifficulty.EASY);		
	}
	
	/// <summary>
	/// With no previous challenge (initial fill) the challenge begins at once; as a replacement it
	/// records the finished one's id and starts a cooldown instead. A null challenge returns false
	/// and leaves the active list untouched.
	/// </summary>
	private bool AddNewChallenge(Challenge challenge, Challenge previous)
	{
		if (challenge == null)
		{
			return false;
		}
		
		if (previous == null)
		{
			challenge.Begin();
		}
		else
		{
			challenge.PreviousChallengeId = previous.Id;
			challenge.StartCooldown();
		}
		
		challenge.AddCompletedAction(OnChallengeComplete);
		
		_activeChallenges.Add(challenge);
		
		return true;
	}
	
	/// <summary>
	/// Searches the regular pool before the ks pool, so if an id appears in both, the regular
	/// challenge is returned.
	/// </summary>
	public Challenge GetChallengeById(string id)
	{
		foreach(Challenge challenge in _challenges)
		{
			if(challenge.Id == id)
			{
				return challenge;
			}
		}
		
		foreach(Challenge challenge in _ksChallenges)
		{
			if(challenge.Id == id)
			{
				return challenge;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Ids that match no loaded challenge, or whose challenge is INACTIVE, are dropped, and the
	/// save is rewritten at once so they disappear from storage. Must run after
	/// LoadChallengesFromXML, because GetChallengeById reads the pools it builds.
	/// </summary>
	private void LoadSave()
	{
		string[] IDs = StorageHelper.ReadXml<string[]>("ChallengeManager.ActiveChallenges", null);
		
		_activeChallenges = new List<Challenge>();
		
		if (IDs != null)
		{
			foreach(string id in IDs)
			{
				Challenge challenge = GetChallengeById(id);
				if(challenge != null && challenge.State != Challenge.EState.INACTIVE)
				{
					challenge.AddCompletedAction(OnChallengeComplete);
					_activeChallenges.Add(challenge);
				}
			}
		}
		
		SaveActiveChallenges();
	}
	
	/// <summary>
	/// Finds a challenge already completed and now inactive, unlike the never-started search below.
	/// </summary>
	public Challenge GetFirstInactiveChallenge(Challenge.EDifficulty difficulty)
	{
		return _challenges.Find(challenge => 
		        challenge.Completed
		     && challenge.State == Challenge.EState.INACTIVE
		     && challenge.Difficulty == difficulty		                                                                                                                                                                                                     	
		     );
	}
	
	/// <summary>
	/// Uncompleted and INACTIVE means never started, which is what both the initial fill and
	/// replacements draw from.
	/// </summary>
	private Challenge GetFirstUncompletedChallenge(Challenge.EDifficulty difficulty)
	{
		return _challenges.Find(challenge => 
		        !challenge.Completed
		     && challenge.State == Challenge.EState.INACTIVE
		     && challenge.Difficulty == difficulty		                                                                                                                                                                                                     	
		     );
	}
	
	private Challenge GetFirstUncompletedKSChallenge()
	{
		return _ksChallenges.Find(challenge => 
		        !challenge.Completed
		     && challenge.State == Challenge.EState.INACTIVE
		     );
	}
	
	/// <summary>
	/// Handler of OnChallengeComplete
	/// </summary>
	private void OnChallengeComplete(Challenge challenge)
	{	
		Singleton.Stats.RegisterChallengeComplete(challenge);
		
		SocialHelper.ChallengeCompleted();

		Analytics.LogChallengeCompleted(challenge);
				
		// Statistics, social, analytics and listeners are notified before the active-list check,
		// so they fire even for a challenge that is not in the active list.
		if (_onChallengeCompleted != null)
		{
			_onChallengeCompleted(challenge);
		}

		if (!_activeChallenges.Contains(challenge))
		{
			return;
		}
				
		_activeChallenges.Remove(challenge);
		
		// The replacement is chosen after removal, so the freed slot already counts as empty in
		// the quota checks.
		Challenge nextChallenge = GetNextChallengeToAdd();		
		AddNewChallenge(nextChallenge, challenge);
		
		SaveActiveChallenges();
	}
	
	private void LoadChallengesFromXML()
	{
		XmlDocument xml = Utils.LoadXMLConfigFromAssetBundleAsXML("Challenges");
		
		XmlNode challenges = xml["challenges"];
		
		_challenges = new List<Challenge>();
		_ksChallenges = new List<Challenge>();
		
		var nodeList = challenges.SelectNodes("challenge");
		foreach (XmlNode node in nodeList)
		{
			// Each challenge is built with this manager's GameObject passed in.
			_challenges.Add(Challenge.CreateFromXmlNode(node, gameObject));
		}
		
		var ksNodeList = challenges.SelectNodes("kschallenge");
		foreach (XmlNode node in ksNodeList)
		{
			_ksChallenges.Add(Challenge.CreateFromXmlNode(node, gameObject));
		}
	}
	
	public void Init()
	{
		LoadChallengesFromXML();
		LoadSave();
		
		// Skips the initial fill when the save already restored a full set of 5.
		if (_activeChallenges.Count < TOTAL_CHALLENGES_COUNT)
		{
			StartInitialChallenges();
		}
	}
	
	/// <summary>
	/// Sorting before writing keeps the stored id order stable: regular challenges from EASY to
	/// ELITE, with ks challenges last.
	/// </summary>
	private void SaveActiveChallenges()
	{
		// Sort
		_activeChallenges.Sort(ChallengeComparer);
		
		string[] ids = new string[_activeChallenges.Count];
        
		for (int i = 0; i < _activeChallenges.Count; i++)  
		{  
			ids[i] = _activeChallenges[i].Id;
		}
		
		// Written through the cached storage under the same key LoadSave reads back.
		StorageManagerCached.WriteCached("ChallengeManager.ActiveChallenges", ids);
    }
	
	public int GetIncompletedCount()
    {
        return _activeChallenges.Count;            
    }
	
	public System.Collections.Generic.List<Challenge> GetCurrentChallenges()
	{
		// Returns a new list, so callers adding or removing items do not change the active set,
		// though the Challenge objects are shared.
		List<Challenge> list = new List<Challenge>(_activeChallenges);
		
		return list;
	}
	
	/// <summary>
	/// Counts only regular challenges; a ks challenge never uses a difficulty quota slot.
	/// </summary>
	private int GetCurrentChallengesCount(Challenge.EDifficulty difficulty)
	{
		return _activeChallenges.FindAll(
		challenge => 
		challenge.Difficulty == difficulty
		&& !challenge.IsKillingSpree
		).Count;
	}
	
	private bool IsThereActiveKSChallenge()
	{
		return _activeChallenges.Find(
		challenge => 
		challenge.IsKillingSpree
		) != null;
	}
	
	/// <summary>
	/// Orders ks challenges after regular ones and regular ones EASY before VETERAN before ELITE; a
	/// VETERAN compared with an EASY returns 1, and with an ELITE returns -1.
	/// </summary>
	private static int ChallengeComparer(Challenge c1, Challenge c2)
	{
		if (c1.IsKillingSpree)
		{
			return 1;
		}
		
		if (c2.IsKillingSpree)
		{
			return -1;
		}
		
		if (c1.Difficulty == c2.Difficulty)
		{
			return 0;
		}

		switch (c1.Difficulty)
		{
			case Challenge.EDifficulty.EASY:
				return -1;
			case Challenge.EDifficulty.VETERAN:
				return c2.Difficulty == Challenge.EDifficulty.EASY ? 1 : -1;
			case Challenge.EDifficulty.ELITE:
				return 1;
		}

		return 0;
	}
}
