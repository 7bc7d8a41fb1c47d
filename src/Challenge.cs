/*
 * Base for persistent challenges built from XML. CreateFromXmlNode picks a subclass by its type
 * attribute, fills shared fields and lets the subclass parse its own data. It then loads saved
 * state under a key prefix built from the id. While enabled, Update checks progress against
 * TargetValue and completes the challenge once, paying soft currency and stars and raising
 * completion callbacks. A COOLDOWN challenge returns to ACTIVE with fresh progress when its time
 * runs out. Persistent setters write to cached storage, and state changes also go to listeners.
 */
using System;
using UnityEngine;

/// <summary>
/// Base class for Challenge.
/// </summary>
[ExecuteInEditMode]
public abstract class Challenge : MonoBehaviour
{
    private Action<Challenge> _onCompleted;
    private Action<EState> _onStateChanged;

    public enum EDifficulty
    {
		EASY, VETERAN, ELITE
    }


	public enum EState 
	{
		INACTIVE, 	// Will never be completed, will never show up in the list
		ACTIVE,		// Player may complete it
		COOLDOWN	// Cools down to Active after CooldownDuration
	}

    #region Inspector properties

    public int TargetValue;

    [HideInInspector]
    [SerializeField]
	private EState _state;

    public EDifficulty Difficulty;

    [SerializeField]
    [HideInInspector]
    private string _id;

    public string Name;

    public int RewardStars;

    public int BaseRewardSoftCurrency;

    #endregion

    /// <summary>
    /// Seconds taken off the remaining cooldown by ForceSetCooldownTime; kept in memory only and
    /// cleared by StartCooldown.
    /// </summary>
    private int _forceTime;
    private int _cooldownStartTimeSec;
    private int _initialValue;
    private bool _completed;
    private int _completeTimeSec;
    private bool _isKillingSpree;
    private string _previousChallengeId;
    /// <summary>
    /// Starts true and is set false only on completion with GUI effects enabled; it is not written
    /// to storage.
    /// </summary>
    private bool _stampAlreadyShowed = true;

    #region Public properties

    public void AddCompletedAction(Action<Challenge> action)
    {
        _onCompleted += action;
    }

    public void RemoveCompletedAction(Action<Challenge> action)
    {
        _onCompleted -= action;
    }

    public void AddStateChangedAction(Action<EState> action)
    {
        _onStateChanged += action;
    }

    public void RemoveStateChangedAction(Action<EState> action)
    {
        _onStateChanged -= action;
    }

    public void EraseStateChangedActions()
    {
        _onStateChanged = null;
    }

	[HideInInspector]
    public EState State 
	{ 
		get { return _state; }
		// Each state change is written to the cache first and then reported to listeners.
		private set 
		{
			_state = value;
			StorageManagerCached.WriteCached(StoragePrefix + ".State", _state);
            
            if (_onStateChanged != null)
                _onStateChanged(_state);
		}
	}

	[HideInInspector]
    public string Id
	{
        get { return _id; }
		private set { _id = value; }
	}

    public string NameLocalized
    {
        get
        {
            return Zenmetor.Localization.Strings.GetParticularString("Challenge|Name", _id);
        }
    }

    public string DescLocalized
    {
        get
        {
            // The target value is passed as the format argument of the localized description.
            return Zenmetor.Localization.Strings.GetParticularStringFormat("Challenge|Desc", _id, TargetValue);
        }
    }

    public int RewardSoftCurrency
    {
        get
        {
            int level = Singleton.Player.Level;
            // The base reward is scaled by a level coefficient and rounded: base 100 with a
            // coefficient of 1.5 gives 150.
            return Mathf.RoundToInt(BaseRewardSoftCurrency * Singleton.Progress.GetChallengeCoef(level));
        }
    }

	protected string StoragePrefix { get; private set; }

	[HideInInspector]
    public int StartTimeUnix { get; private set; }  // UTC timestamp

    [HideInInspector]
	public int CooldownDuration { get; private set; }

    [HideInInspector]
	public int RemainigCooldownTimeSec	
	{
		get 
		{
			int nowUtc = Utils.UnixTime();
			// Example: a 3600 s cooldown started 1000 s ago with no forced offset leaves 2600. The
			// result goes negative once time is up, which Update treats as finished.
			return CooldownDuration - (nowUtc-_cooldownStartTimeSec) - _forceTime;
		}
	}

	protected int InitialValue
	{
        get
        {
            return _initialValue;
        }
        set
        {
            _initialValue = value;
            StorageManagerCached.WriteCached(StoragePrefix + ".InitialValue", _initialValue);
        }
	}

    [HideInInspector]
    public bool Completed
    {
        get
        {
            return _completed;
        }
        private set
        {
            _completed = value;
            StorageManagerCached.WriteCached(StoragePrefix + ".Completed", _completed);
        }
    }

    public int CompleteTimeSec
    {
        get
        {
            return _completeTimeSec;
        }
        private set
        {
            _completeTimeSec = value;
            StorageManagerCached.WriteCached(StoragePrefix + ".CompleteTimeSec", _completeTimeSec);
        }
    }

    public bool IsKillingSpree
    {
        get
        {
            return _isKillingSpree;
        }
        private set
        {
            _isKillingSpree = value;
            StorageManagerCached.WriteCached(StoragePrefix + ".IsKillingSpree", _isKillingSpree);
        }
    }

    [HideInInspector]
    public bool StampAlreadyShowed
    {
        get
        {
            return _stampAlreadyShowed;
        }
        set
        {
            _stampAlreadyShowed = value;
        }
    }

    [HideInInspector]
    public string PreviousChallengeId
    {
        get
        {
            return _previousChallengeId;
        }
        set
        {
            _previousChallengeId = value;
            StorageManagerCached.WriteCached(StoragePrefix + ".PreviousChallengeId", _previousChallengeId);
        }
    }

    #endregion

	//-------------------------------------------------
    #region Public methods

	/// <summary>
    /// Starts challenge progress.
    /// </summary>
	public virtual void Begin()
	{
        // The challenge becomes ACTIVE, uncompleted and updating before the baseline is taken, so
        // a later Update can complete it.
        SetActive();
        Completed = false;
        enabled = true;

        ResetProgress();
    }

	//-------------------------------------------------
	/// <summary>
	/// Reset progress to zero while challenge is running.
    /// </summary>
	protected virtual void ResetProgress()
	{
        // Zeroing the baseline first makes subclasses that subtract InitialValue report their raw
        // total, which then becomes the new baseline. With 7 contracts done, InitialValue goes 0
        // then 7, and progress reads 0.
        InitialValue = 0;
        InitialValue = GetProgress();
	}

	//-------------------------------------------------
	/// <summary>
	/// The progress - how much of the required actions are performed.
	/// Should check the persistent storage.
	/// </summary>
    public abstract int GetProgress();

    #endregion

	//-------------------------------------------------
	#region Internals

    private void LoadSave()
    {
        // Fields are read directly, bypassing the setters, so loading writes nothing back;
        // defaults apply when a key is absent.
        _completed = StorageHelper.ReadXml<bool>(StoragePrefix + ".Completed", false);
        _completeTimeSec = StorageHelper.ReadInt(StoragePrefix + ".CompleteTimeSec", 0);

        _state = StorageHelper.ReadXml<EState>(StoragePrefix + ".State", EState.INACTIVE);
        _cooldownStartTimeSec = StorageHelper.ReadInt(StoragePrefix + ".CooldownTimeSec", 0);
        _initialValue = StorageHelper.ReadInt(StoragePrefix + ".InitialValue", 0);
        _previousChallengeId = StorageHelper.ReadString(StoragePrefix + ".PreviousChallengeId", "-");

        // Unlike the other values, this goes through its setter, so it is written back on every
        // load.
        IsKillingSpree = this is KillingSpreeChallenge;
    }
	
	//-------------------------------------------------
    public void ForceSetCooldownTime(int remainingTimeSec)
    {
        // Stores the gap between the current and the requested remaining time. With 2600 s left,
        // asking for 600 sets the offset to 2000, so RemainigCooldownTimeSec then reads 600. The
        // stored start time is rewritten unchanged.
        _forceTime = RemainigCooldownTimeSec - remainingTimeSec;
        StorageManagerCached.WriteCached(StoragePrefix + ".CooldownTimeSec", _cooldownStartTimeSec);
    }

	//-------------------------------------------------
	public void ForceComplete()
	{
		OnComplete();
	}
	
	//-------------------------------------------------
	protected virtual void OnComplete()
	{
		// Only an ACTIVE challenge can complete, and the state moves to INACTIVE right away, so
		// rewards are paid once per activation.
		if (State != EState.ACTIVE) return;
        			
		Completed = true;
		State = EState.INACTIVE;
        enabled = false;

        if (Singleton.Quality.GUIEffects)
            StampAlreadyShowed = false;

        CompleteTimeSec = Utils.UnixTime();
        		
        Singleton.Player.AddSoftCurrency(RewardSoftCurrency, Player.CurrencySource.Challenge, "Challenge Complete", "CREDIT_SC", this);
        Singleton.FrequentKillerClub.AddStars(RewardStars);

        if (_onCompleted != null)
			_onCompleted(this);
	}
	
	//-------------------------------------------------
	protected virtual bool CheckForCompletion()
	{
        return GetProgress() >= TargetValue;
    } 
	
	private bool IsWrongGUID()
	{
		// An id that is null, empty or the empty GUID counts as unset.
		return ((Id == string.Empty) || (Id == null) || (Id == Guid.Empty.ToString()));
	}

	private void PostAwake()
	{
        // A missing id gets a fresh GUID, even in the editor, before the play-mode check.
        if (IsWrongGUID())
            Id = Guid.NewGuid().ToString();
		
		if (!Application.isPlaying)
			return;
		
		// All stored keys for this challenge take the form Chal<id>.<field>, so the id must be
		// final before this line.
		StoragePrefix = "Chal" + Id;

        LoadSave();

        // Inactive challenges get no Update calls until Begin or StartCooldown enables them.
        if (State == EState.INACTIVE)
		    enabled = false;
	}

	//-------------------------------------------------
	/// <summary>
    /// Checks the progress here
	/// </summary>
	public void Update()
	{
		// ExecuteInEditMode makes Unity call Update in the editor too; progress is checked only in
		// play mode.
		if (!Application.isPlaying)
            return;

        if (Completed)
            return;

        // Completion is tested every frame while the challenge is enabled and not completed;
        // OnComplete ignores the call unless the state is ACTIVE.
        bool completed = CheckForCompletion();
		if (completed)
			OnComplete();

        if (State == EState.COOLDOWN)
		{
            // When the cooldown runs out the challenge becomes ACTIVE again and progress is
            // rebased, so for challenges counting from InitialValue, actions done during cooldown
            // do not count.
            if (RemainigCooldownTimeSec <= 0)
			{
                SetActive();
                ResetProgress();
			}
		}
	}

	//-------------------------------------------------
	private void SetActive()
	{
		State = EState.ACTIVE;

        Analytics.LogChallengeUnlocked(this);
	}

	//-------------------------------------------------
	public void StartCooldown()
	{
        // Starting a cooldown drops any forced offset and stamps the start time, which is written
        // to storage; enabling the component lets Update watch for the end.
        _forceTime = 0;

		State = EState.COOLDOWN;
		_cooldownStartTimeSec = Utils.UnixTime();

		StorageManagerCached.WriteCached(StoragePrefix + ".CooldownTimeSec", _cooldownStartTimeSec);

		enabled = true;
    }

	//-------------------------------------------------
    private void SetDataFromXml(System.Xml.XmlNode node)
    {
        Name = XmlHelper.GetStringAttribute(node, "name");
        TargetValue = XmlHelper.GetIntAttribute(node, "targetValue");
        CooldownDuration = XmlHelper.GetIntAttribute(node, "cooldown");
        RewardStars = XmlHelper.GetIntAttribute(node, "stars");
        BaseRewardSoftCurrency = XmlHelper.GetIntAttribute(node, "sc");
        Id = XmlHelper.GetStringAttribute(node, "id");

        string difficulty = XmlHelper.GetStringAttribute(node, "difficulty");
        
        // The difficulty attribute must name an EDifficulty member exactly; Enum.Parse throws
        // otherwise.
        Difficulty = (EDifficulty)Enum.Parse(typeof(EDifficulty), difficulty);

        // Subclass data is parsed before PostAwake builds the storage prefix and loads the saved
        // state.
        SetSpecificData(XmlHelper.GetStringAttribute(node, "specific"));

        PostAwake();
    }

	//-------------------------------------------------
    /// <summary>
    /// Implemented in the inheritants
    /// </summary>
    protected virtual void SetSpecificData(string data)
    {
        // By default do nothing
    }

    //-------------------------------------------------
    public static Challenge CreateFromXmlNode(System.Xml.XmlNode node, GameObject holder)
    {
        string type = XmlHelper.GetStringAttribute(node, "type");

        Challenge challenge = null;

        // Each type string selects the Challenge subclass added as a component to holder.
        switch (type)
        {
            case "KILL_SPECIAL":
                challenge = holder.AddComponent<GetXKillsBySpecialWay>();
                break;

            case "KILL_SPECIAL_IN_A_ROW":
				challenge = holder.AddComponent<GetXKillsBySpecialWayInARow>();
				break;

			case "COMPLETE_CONTRACT_TYPE":
				challenge = holder.AddComponent<CompleteXContractsCertainType>();
				break;

			case "COMPLETE_CONTRACT_IN_LOCATION":
				challenge = holder.AddComponent<CompleteXContractsInLocation>();
				break;

            case "SPECIAL_ACTION":
                challenge = holder.AddComponent<DoSomethingXTimes>();
                break;

            case "SPECIAL_ACTION_FOR_Y_SECONDS":
                challenge = holder.AddComponent<DoSomethingXTimesForYSeconds>();
                break;

            case "KILL_WITH_FIREARMS_WEAPON_ID":
                challenge = holder.AddComponent<GetXKillsUsingWeapon>();
                break;

            case "KILL_WITH_FIREARMS_WEAPON_TYPE":
                challenge = holder.AddComponent<GetXKillsUsingTypeOfWeapon>();
                break;

            case "KILL_WITH_MELEE_WEAPON_TYPE":
                challenge = holder.AddComponent<GetXMeleeKillsUsingWeapon>();
                break;

            case "KILL_WITH_SCOPE":
                challenge = holder.AddComponent<GetXKillsUsingScope>();
                break;

            case "COMPLETE_CONTRACT_IN_LESS_THEN":
                challenge = holder.AddComponent<CompleteContractInXSeconds>();
                break;

            case "KS_CHALLENGE":
                challenge = holder.AddComponent<KillingSpreeChallenge>();
                break;
        }
            

        challenge.SetDataFromXml(node);

        return challenge;
    }

    #endregion
}
