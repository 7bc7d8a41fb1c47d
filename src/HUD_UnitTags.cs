/*
 * Keeps HUD markers attached to units. Host-bound tags follow a live unit's head and show its
 * name, health bar and status icons. Free tags (XP reward, headshot, critical, custom text) appear
 * above a unit's position, wait, hold and then fade out. The Add methods build a UnitTag from a
 * prefab parented under this transform and store it in one of two lists. Every frame, Update drops
 * tags whose host is gone or whose fade has ended, moves each remaining tag to its projected
 * screen position, and then stacks free tags that share a host vertically. New free tags for a
 * host are delayed past the latest start time already pending for that host.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUD_UnitTags : MonoBehaviour
{
    /// <summary>
    /// XpForKill, HeadShot, Critical and FreeLabel make a free tag (see UnitTag.IsFree); the other
    /// kinds stay bound to their host.
    /// </summary>
    public enum TagType
    {
        None,
        Scare,
        LastUnit,
        Symbol,
        Critical,
        XpForKill,
        HeadShot,
        FreeLabel,
        AutoAim,
    };
    
    
    public GameObject ScaredPrefab;        // unity objects for tags
    public GameObject LastUnitPrefab;
    public GameObject SymbolPrefab;
    public GameObject XPSymbolPrefab;
	
	 /// <summary>
	 /// Unit that last got the auto-aim tag, so that a repeated call for the same unit does
	 /// nothing.
	 /// </summary>
	 Unit _lastAutoAimUnit = null;
    
    
    /// <summary>
    /// Host-bound tags; DeleteUnitTags destroys and removes them once their host is null or
    /// neutralized.
    /// </summary>
    private List<UnitTag> _tags = new List<UnitTag>();       // list of tags
    /// <summary>
    /// Free tags keep only their host's ID after init; they are removed once their state reaches
    /// ShouldBeDeleted.
    /// </summary>
    private List<UnitTag> _freeTags = new List<UnitTag>();   // list of free tags


    private void AddTagImpl(UnitTag unitTag)
    {
        _tags.Add(unitTag);
    }
    
    private void AddFreeTagImpl(UnitTag unitTag)
    {
        // The new tag's own pause is added to the latest pending pause for the same host. Example:
        // own pause 0.5 and a sibling still waiting 1.2 gives 1.2 + 0.5 = 1.7. With no later
        // sibling the pause simply doubles (0.5 → 1.0).
        float prevSiblingTime = GetTimeToStart(unitTag.TimeToStart, unitTag.HostID);
        unitTag.TimeToStart += prevSiblingTime;
        _freeTags.Add(unitTag);
    }

    public void AddScareIcon(Unit unit)
    {
        AddTagImpl(new UnitTag(ScaredPrefab, unit, transform, TagType.Scare));
    }
    
    public void AddUnitSymbol(Unit unit)
    {
        AddTagImpl(new UnitTag(SymbolPrefab, unit, transform, TagType.Symbol));
    }
	
	public void AddAutoAimSymbol(Unit unit)
	{
		if (_lastAutoAimUnit == unit)
			return;
		
		_lastAutoAimUnit = unit;
		// Only one auto-aim tag exists at a time, so any earlier one is destroyed before the new
		// one is added.
		RemoveAll(TagType.AutoAim);
        AddTagImpl(new UnitTag(SymbolPrefab, unit, transform, TagType.AutoAim));
	}
    
    public void AddFreeTag(Unit unit, TagType type)
    {
        AddFreeTagImpl(new UnitTag(XPSymbolPrefab, unit, transform, type));
    }
    
    public void AddFreeTagLabel(Unit unit, string Caption)
    {
        AddFreeTagImpl(new UnitTag(XPSymbolPrefab, unit, transform, Caption));
    }
    
    public void Remove(Unit unit, TagType type)
    {
        foreach (UnitTag tag in _tags)
        {
            // Only the first match is removed, and the break is required because the list is
            // changed inside the foreach, which would otherwise throw on the next step.
            if (tag.Host == unit && tag.Type == type)
            {
                tag.Destroy();
                _tags.Remove(tag);
                break;
            }   
        }
    }
    
    public void RemoveAll()
    {
        // Clears free tags only; host-bound tags in _tags are left alone.
        foreach (UnitTag tag in _freeTags)
        {
            tag.Destroy();
        }

        _freeTags.Clear();
    }

    public void RemoveAll(Unit unit)
    {
        // Objects are destroyed inside the loop and list entries are removed afterwards, because
        // removing during a foreach would throw.
        foreach (UnitTag tag in _tags)
        {
            if (tag.Host == unit)
                tag.Destroy();
        }
        _tags.RemoveAll( (UnitTag tag) => tag.Host == unit );
    }

    public void RemoveAll(TagType type)
    {
        foreach (UnitTag tag in _tags)
        {
            if (tag.Type == type)
                tag.Destroy();
        }
        _tags.RemoveAll( (UnitTag tag) => tag.Type == type);
    }

    void Update()
    {
        // Pruning runs first so that no tag is updated with a destroyed object or a null host.
        DeleteUnitTags();
        DeleteFreeTags();

        foreach (UnitTag tag in _tags) tag.Update();
        foreach (UnitTag tag in _freeTags) tag.Update();

        // Stacking must run after the per-tag updates. Each update resets the tag's position from
        // the projection, and LiftUpWithOffset only adds to that position, so the offsets do not
        // pile up across frames.
        FreeTagsPostMovement();
    }

    void DeleteUnitTags()
    {
        foreach (UnitTag tag in _tags)
        {
            if (null == tag.Host || tag.Host.IsNeutralized() || tag.Host.IsDuringNeutralization)
                tag.Destroy();
        }
        // Null hosts are removed first so the next predicate can call methods on Host without a
        // null dereference.
        _tags.RemoveAll((UnitTag tag) => null == tag.Host);
        _tags.RemoveAll((UnitTag tag) => tag.Host.IsNeutralized() || tag.Host.IsDuringNeutralization);
    }

    void DeleteFreeTags()
    {
        foreach (UnitTag tag in _freeTags)
        {
            if (tag.CanBeDeleted())
                tag.Destroy();
        }
        _freeTags.RemoveAll((UnitTag tag) => tag.CanBeDeleted());
    }

    /// <summary>
    /// Returns the larger of startTime and the highest TimeToStart among free tags with the same
    /// host ID. Waiting tags count their remaining delay here, since it shrinks while they wait.
    /// </summary>
    float GetTimeToStart(float startTime, int hostID)
    {
        float prevSiblingTime = startTime;

        foreach (UnitTag tag in _freeTags)
        {
            if (tag.HostID != hostID)
                continue;
            
            if (tag.TimeToStart <= prevSiblingTime)
                continue;
            
            prevSiblingTime = tag.TimeToStart;
        }

        return prevSiblingTime;
    }

    void FreeTagsPostMovement()
    {
        // Flags are cleared first; then each unhandled tag triggers one pass for its whole host
        // group, which marks every member, so each group is stacked once per frame.
        foreach (UnitTag tag in _freeTags)
        {
            tag.IsPostMove = false;
        }
        
        foreach (UnitTag tag in _freeTags)
        {
            if (!tag.IsPostMove) PostMovement(tag);
        }
    }

    void PostMovement(UnitTag tag)
    {
        List<UnitTag> sameHostID = new List<UnitTag>();

        foreach (UnitTag subTag in _freeTags)
        {
            if (!subTag.IsPostMove && subTag.HostID == tag.HostID)
                sameHostID.Add(subTag);
        }
        
        // Sorting by ascending LifeTime (frames alive) puts the newest tag at offset 0 and older
        // ones higher up.
        sameHostID.Sort( (UnitTag lhs, UnitTag rhs) => lhs.LifeTime - rhs.LifeTime);

        int offset = 0;
        foreach (UnitTag someTag in sameHostID)
        {
            someTag.LiftUpWithOffset(offset);
            offset++;
        }
    }
    
   
    /// <summary>
    /// One instantiated tag prefab and its state. A host-bound tag follows its unit's head and
    /// switches its icons each frame. A free tag drops its host reference after init and runs the
    /// Wait → Fly → Fade → ShouldBeDeleted sequence.
    /// </summary>
    private class UnitTag
    {
        private const float SNIPER_SCALE_COEF = 2.0f;
        /// <summary>
        /// Alpha used for the icon, health bar and name when the host is farther away than the
        /// active weapon's range.
        /// </summary>
        private const float FAR_AWAY_TRANSPARENCY = 0.625f;

        private enum State
        {
            Wait,
            Fly, 
            Fade,
            ShouldBeDeleted
        };
        
        Unit _host;                     // unit of a tag
        GameObject _gameObject;         // local unity object
        Transform _transform;           // transform component of _gameObject
        bool _isFarAway;                // whether player is far away

        // regular scope attributes
        SpriteText _unitName;           // "UnitName" object
        HUD_TagHealthBar _healthBar;    // "HealthBar" object

        // free tag attributes
        TagType _type;
        
        VisibleGameObject _iconRegular;
        VisibleGameObject _iconTarget;
        VisibleGameObject _iconRegularOnce;
        VisibleGameObject _iconTargetOnce;
        VisibleGameObject _iconAutoAim;
        VisibleGameObject _iconEndlessBoss;
        VisibleGameObject _iconEndlessSpecial;
        
        Transform _unitNameTransform;

        public bool IsPostMove = false;
        SpriteText _text;               // text for flyvoice tags
        Vector3 _initPos;               // for flyvoice tags
        float _timeToLive;              // for flyvoice tags (time to live)
        float _timeToStart;             // for flyvoice tags
        float _timeToFadeCurr;          // for flyvoice tags (fading begins)
        float _timeToFadeFull;          // for flyvoice tags (fading takes)
        /// <summary>
        /// Set only for free tags; host-bound tags keep 0.
        /// </summary>
        int _hostID;                    // getting id for host to have optimized comparison
        State _state;                   // for flyvoice tags
        AutoTag _tagScript;             // to use script as prefab properties container
        /// <summary>
        /// Frames since creation, incremented in Update; used to order stacked free tags.
        /// </summary>
        int _lifeTime;
        string _drawingString;

        
        /// <summary>
        /// Under sniper scaling the object is halved and the name text doubled, so the name keeps
        /// its full size (0.5 × 2 = 1) while the rest shrinks.
        /// </summary>
        static Vector3 SNIPER_SCALE_VEC_OBJ = Vector3.one/2;
        static Vector3 SNIPER_SCALE_VEC_TXT = Vector3.one*2;

        public UnitTag(GameObject prefab, Unit host, Transform tr, TagType type)
        {
            MainInit(prefab, host, tr, type);
        }


        public UnitTag(GameObject prefab, Unit host, Transform tr, string drawingString)
        {
            // Assigned before MainInit because InitFreeTag copies DrawingString into the text for
            // FreeLabel.
            DrawingString = drawingString;
            MainInit(prefab, host, tr, TagType.FreeLabel);
        }
        
        public Unit Host         { get { return _host;   } }
        public int  HostID       { get { return _hostID; } }
        public TagType Type      { get { return _type;  } }

        public float TimeToStart 
        {
            get
            {
                return _timeToStart;
            } 

            set
            {
                _timeToStart = value;
            }
        } // for free tags

        public string DrawingString
        {
            get
            {
                return _drawingString;
            }

            set
            {
                _drawingString = value;
            }
        }


        public bool IsFree()
        {
            return (TagType.XpForKill == _type) ||
                   (TagType.HeadShot == _type) ||
                   (TagType.Critical == _type) ||
                   (TagType.FreeLabel == _type) ;
        }
        
        public bool CanBeDeleted()
        {
            return (State.ShouldBeDeleted == _state);
        }

        
        public int LifeTime
        {
            get
            {
                 return _lifeTime; 
            }
        }

        private void MainInit(GameObject prefab, Unit host, Transform tr, TagType type)
        {
            // Free kinds start with an extra scale of 3, which UpdatePosAndGetScale shrinks each
            // frame; other kinds start with none.
            switch(type)
            {
                case TagType.Critical:
                case TagType.XpForKill:
                case TagType.HeadShot:
                case TagType.FreeLabel:
                _addScale = 3.0f;
                break;
                default:
                _addScale = 0.0f;
                break;
            }
            
            InitCommon(prefab, host, tr, type);

            if (IsFree())
                InitFreeTag();
            
            // This runs for every kind. For free tags _host is already null here, so the icons are
            // created hidden and none is turned on.
            InitUnitSymbol();
   
            InitComplexTag();
        }
        
        private void InitCommon(GameObject prefab, Unit host, Transform tr, TagType type)
        {
            _host = host;
            _type = type;
            _transform = tr;

            // The instance is registered with the HUD and parented to the HUD transform; Destroy
            // undoes both.
            _gameObject = Instantiate(prefab) as GameObject;
            World.HUD.RegisterElement(_gameObject);
            _gameObject.transform.parent = _transform; 
        }

        private void InitFreeTag()
        {
            _tagScript = _gameObject.GetComponent<AutoTag>();
          

            // flyvoice tag
            _initPos = _host.transform.position;
            // The start point is fixed at creation, so the tag stays where the unit was even if
            // the unit moves.
            _initPos.y += _tagScript.StartHeightFromFloor;
            _timeToStart = _tagScript.PauseTimeBeforePrevious;
            _timeToLive = _tagScript.TimeToLive;
            _timeToFadeCurr = _tagScript.TimeToFade;
            _timeToFadeFull = _timeToFadeCurr;
            _text = Utils.FindComponent<SpriteText>(_gameObject, "Text");
            
            
            if (_type == TagType.XpForKill)
            {
                string xpStr = Zenmetor.Localization.Strings.GetString("XP");
                _text.Text = string.Format("+{0} {1}", _host.GetProp().XpReward, xpStr);
                _text.Color = _tagScript.XPColor;
            }
            else if (_type == TagType.HeadShot)
            {
                _text.Text = Zenmetor.Localization.Strings.GetString("Headshot");
                _text.Color = _tagScript.HeadShotColor;
            }
            else if (_type == TagType.Critical)
            {
                _text.Text = Zenmetor.Localization.Strings.GetString("Critical");
                _text.Color = _tagScript.CriticalColor;   
            }
            else if (_type == TagType.FreeLabel)
            {
                _text.Text = DrawingString;
                _text.Color = _tagScript.FreeLabelColor;                
            }
            
            // The host reference is dropped after taking its ID. Update routes the tag to
            // UpdateFreeTag because the host is null, and grouping uses the ID. The object stays
            // hidden until the wait ends.
            _hostID = _host.GetGUID();
            _host = null;
            _gameObject.SetActiveRecursively(false);
        }

        private void InitUnitSymbol()
        {
            // Icons are found by child name in the prefab and start hidden. Lookup stops at the
            // first missing name, which leaves that field and every later one null.
            _iconRegular = CreateVisibleGameObject("SymbolRegular");
            if (_iconRegular == null)
                return;

            _iconTarget = CreateVisibleGameObject("SymbolTarget");
            if (_iconTarget == null)
                return;
            
            _iconRegularOnce = CreateVisibleGameObject("SymbolRegularOnce");
            if (_iconRegularOnce == null)
                return;
            
            _iconTargetOnce = CreateVisibleGameObject("SymbolTargetOnce");
            if (_iconTargetOnce == null)
                return;			
			
			_iconAutoAim = CreateVisibleGameObject("SymbolAutoAim");
            if (_iconAutoAim == null)
                return;		

            _iconEndlessBoss = CreateVisibleGameObject("SymbolEndlessBoss");
            if (_iconEndlessBoss == null)
                return;

            _iconEndlessSpecial = CreateVisibleGameObject("SymbolEndlessSpecial");
            if (_iconEndlessSpecial == null)
                return;

            if (null == _host)
                return;
            
            if (_host.IsTarget)
                _iconTarget.Visible = true;
            else
                _iconRegular.Visible = true;
        }

        private VisibleGameObject CreateVisibleGameObject(string name)
        {
            GameObject go = Utils.FindObject(_gameObject, name);
            if( go == null)
                return null;

            return new VisibleGameObject(go, false);
        }
        
        private void InitComplexTag()
        {
            GameObject proto1 = Utils.FindObject(_gameObject, "UnitName", true);
            GameObject proto2 = Utils.FindObject(_gameObject, "HealthBar", true);

            // Both children must exist; otherwise _unitName stays null and UpdateComplexTag
            // returns early for this tag.
            if (proto1 == null || proto2 == null)
                return;

            if (null != proto1) _unitName = proto1.GetComponent<SpriteText>();
            if (null != proto2) _healthBar = proto2.GetComponent<HUD_TagHealthBar>();

            if (null != _unitName)
            {
                _unitNameTransform = _unitName.transform;
                _unitNameTransform.localScale = Vector3.one;
                
                // Sniper scaling is decided only here at creation, while the object scale is
                // re-evaluated every frame.
                if (IsNeedToScaleTag())
                    _unitNameTransform.localScale = SNIPER_SCALE_VEC_TXT;
                
                _unitName.Text = _host.GetRole().ScreenName;
                if (_host.IsTarget) 
                    _unitName.gameObject.SetActiveRecursively(true);
                else
                    _unitName.gameObject.SetActiveRecursively(false);
            }

            if (null != _healthBar)
            {
                _healthBar.Init(_host);
            }
        }
        
        
        
        public void Update()
        {
            _lifeTime++;
            if (null == _host)
                UpdateFreeTag();
            else
                UpdateOwnTag();
        }
        
      
        
        public void Destroy()
        {
            World.HUD.UnregisterElement(_gameObject);
            UnityEngine.Object.Destroy(_gameObject);
        }

        private void UpdateFreeTag()
        {
            // alter time scale might be >1.0 or <1.0
            float deltaTime = Time.deltaTime;
            // Time.deltaTime is scaled by timeScale, so dividing gives back real frame time and
            // free tags keep their pace in slow motion. Example: timeScale 0.5 and deltaTime 0.01
            // gives 0.02. At timeScale 0 the value is left as it is.
            if (0.0f < Time.timeScale)
                deltaTime /= Time.timeScale; // then we don't need alterTimeScale anymore
            
            

            // init if not inited
            if (State.Wait == _state)
            {
                // Once the delay drops below zero the tag turns on and falls through into Fly in
                // the same frame.
                _timeToStart -= deltaTime;                
                if (_timeToStart < 0.0f)
                {
                    _state = State.Fly;
                    _gameObject.SetActiveRecursively(true);
                }
                else
                    return;
            }
            
            // fly
            if (State.Fly == _state)
            {
                _timeToLive -= deltaTime;
                UpdatePosAndGetScale(_initPos);
                
                // Switching to Fade returns at once, so fading starts on the next frame.
                if (_timeToLive <= 0.0f)
                {
                    _state = State.Fade;
                    return;
                }
            }

            // fade
            if (State.Fade == _state)
            {
                _timeToFadeCurr -= deltaTime;
                float transp = _timeToFadeCurr;
                
                if (transp < 0.0f) 
                    transp = 0.0f;

                // Alpha is the remaining share of the fade. Example: TimeToFade 0.5 with 0.2 left
                // gives 0.4. The clamp keeps alpha from going negative on the last frame.
                transp /= _timeToFadeFull;
                
                Color col = _text.Color;
                col.a = transp;
                _text.Color = col;
                
                UpdatePosAndGetScale(_initPos);
                
                // The object is destroyed by DeleteFreeTags at the start of the next Update.
                if (_timeToFadeCurr < 0.0f)
                    _state = State.ShouldBeDeleted;
            }
        }

        private void UpdateOwnTag()
        {
            Vector3 headPos = _host.GetBody().GetHeadPositionForTag();
            Vector3 chestPos = _host.GetBody().GetChestPositionForTag();
            
            UpdatePosAndGetScale(headPos, chestPos);            
            UpdateComplexTag();            
        }

        private void UpdatePosAndGetScale(Vector3 pos)
        {
            UpdatePosAndGetScale(pos, pos);
        }

        /// <summary>
        /// The extra scale is multiplied by 0.6 before use, once per frame rather than per second.
        /// Example: a free tag starts at 3, then uses 1.8, 1.08, 0.648 and so on, giving a
        /// first-frame scale of 2.8 normally or 2.3 on x and y under sniper scaling.
        /// </summary>
        private void UpdatePosAndGetScale(Vector3 headPos, Vector3 chestPos)
        {
            // preinit
            Vector3 hudPos = new Vector3(0.0f, 0.0f, 0.0f);
            
            // scale
            _gameObject.transform.localScale = Vector3.one;
            
            // add scale
            _addScale *= 0.6f;

            // all
            if (IsNeedToScaleTag()) 
            {
                _gameObject.transform.localScale = new Vector3(SNIPER_SCALE_VEC_OBJ.x + _addScale, SNIPER_SCALE_VEC_OBJ.y + _addScale, SNIPER_SCALE_VEC_OBJ.z);
            }
            else
            {
                _gameObject.transform.localScale = new Vector3(1.0f + _addScale, 1.0f + _addScale, 1.0f);
            }

            // pos
            bool needToShow = HUD_Utils.WorldToHUD(headPos, ref hudPos);
            // The z value comes from the HUD transform's local position; only x and y come from
            // the projection.
            Vector3 tagPos = _transform.localPosition;
            if (needToShow)
            {
                tagPos.x = hudPos.x;
                tagPos.y = hudPos.y;
            }
            else
            {
                // Points behind the camera are parked at (1500, 0).
                tagPos.x = 1500.0f;
                tagPos.y = 0.0f;
            }
            
            _gameObject.transform.position = tagPos; // only setting parent transform position is enough
			

			
			// The auto-aim icon takes x from the head and y from the auto-aim point when both
			// project in front of the camera. It is forced visible here, and for host-bound tags
			// UpdateComplexTag, which runs next, sets its final visibility.
			if (null != _iconAutoAim)
			{
				Vector3 pseudoSquad = new Vector3(0.0f, 0.0f, 0.0f);
				needToShow = needToShow && HUD_Utils.WorldToHUD(_host.GetBody().GetPositionForAutoAimTag(), ref pseudoSquad);
				
				if (needToShow)
				{
					tagPos.y = pseudoSquad.y;	
				}
				
				_iconAutoAim.SetPosition(tagPos);
				if (!_iconAutoAim.Visible) _iconAutoAim.Visible = true;				
			}
        }
        
        
        public void LiftUpWithOffset(int offset)
        {
            // Starts from the position set this frame by UpdatePosAndGetScale. Example:
            // StackOffsetY 20 and offset 2 lift the tag by 40.
            Vector3 pos = _gameObject.transform.position;
            pos.y += offset * _tagScript.StackOffsetY;
            _gameObject.transform.position = pos;

            IsPostMove = true;
        }

        private void UpdateComplexTag()
        {
            if (null == _host || null == _unitName)
                return;
			
			// Endless priorities: a BonusTarget unit shows the special icon, any other target
			// shows the boss icon, and either one hides the four normal icons.
			UpdatePartOfComplexTag(_iconAutoAim, World.Instance.NeedToShowAutoAimOn(_host));
            
            bool isEndless = Singleton.MissionManager.ActiveMission.IsEndless;
            bool isTarget = _host.IsTarget;
            bool isEndlessSpecial = isEndless && _host.GetProp().MindType == UnitMindType.BonusTarget;
            bool isEndlessBoss = isEndless && isTarget && !isEndlessSpecial;

            // highest priority icons
            UpdatePartOfComplexTag(_iconEndlessSpecial, isEndlessSpecial);

            // medium priority icons
            UpdatePartOfComplexTag(_iconEndlessBoss, isEndlessBoss);
            bool anotherHighPriorityIconVisible = isEndlessSpecial || isEndlessBoss;

            // low priority icons
            bool isSingleLastUnit = World.EnemiesManager.LiveUnits.Count == 1;
            // With no endless icon shown, exactly one of these four is visible; the Once variants
            // are used when exactly one live enemy remains.
            UpdatePartOfComplexTag(_iconTargetOnce, !anotherHighPriorityIconVisible && isTarget && isSingleLastUnit);
            UpdatePartOfComplexTag(_iconTarget, !anotherHighPriorityIconVisible && isTarget && !isSingleLastUnit);
            UpdatePartOfComplexTag(_iconRegularOnce, !anotherHighPriorityIconVisible && !isTarget && isSingleLastUnit);
            UpdatePartOfComplexTag(_iconRegular, !anotherHighPriorityIconVisible && !isTarget && !isSingleLastUnit);
        }
        
        private void UpdatePartOfComplexTag(VisibleGameObject icon, bool condition)
        {
            // Acts only when visibility changes; hiding an icon skips the distance check.
            if (icon.Visible == condition)
                return;
            
            icon.Visible = condition;
            if (!icon.Visible)
                return;
			
			float weaponRange = World.PlayerController.ActiveWeapon.Range;
            // Squared values avoid a square root. Example: range 50 compares against 2500.
            bool isFarAway = _host.DistToPlayerSqr() > weaponRange*weaponRange;
            // _isFarAway is one flag per tag shared by all its icons, so transparency is reapplied
            // only when that flag flips.
            if (isFarAway == _isFarAway)
                return;
            
            _isFarAway = isFarAway;
			
			if (_isFarAway) 
			{
				icon.SetTransparency(FAR_AWAY_TRANSPARENCY);
                 _healthBar.SetTransparency(FAR_AWAY_TRANSPARENCY);
			}		
			else
			{
				 icon.SetTransparency(1.0f);
                 _healthBar.SetTransparency(1.0f);
			}
			
			// The name's alpha is changed only while the name object is active, which
			// InitComplexTag allows only for targets.
			if (_unitName.gameObject.active)
			{
	            Color color = _unitName.Color;
		            
	            if (_isFarAway)
	                color.a = FAR_AWAY_TRANSPARENCY;
	            else
	                color.a = 1.0f;
	            
	            _unitName.SetColor(color);			
			}
        }

        private float _addScale;
        
        /// <summary>
        /// False with no weapon or while zoomed through an attached scope; otherwise true only in a
        /// sniper mission.
        /// </summary>
        private bool IsNeedToScaleTag()
        {
            Weapon weapon = World.PlayerController.ActiveWeapon;
            if (weapon == null) return false;
            if (weapon.IsInZoomState && weapon.IsScopeAttached) return false;
            return Singleton.MissionManager.ActiveMission != null && Singleton.MissionManager.ActiveMission.IsSniper();
        }

        private void HideUnitSymbols()
        {
            _iconRegular.Visible = false;
            _iconTarget.Visible = false;
            _iconRegularOnce.Visible = false;
            _iconTargetOnce.Visible = false;
            _iconAutoAim.Visible = false;
            _iconEndlessBoss.Visible = false;
            _iconEndlessSpecial.Visible = false;
        }

        /// <summary>
        /// Caches the active state so repeated assignments skip SetActiveRecursively.
        /// SetTransparency expects a PackedSprite on the object.
        /// </summary>
        private class VisibleGameObject
        {
            private PackedSprite _sprite;
            readonly private GameObject _go;
            private bool _visible;

            public VisibleGameObject(GameObject go, bool visible)
            {
                _go = go;
                _sprite = _go.GetComponent<PackedSprite>();
                _visible = visible;
                _go.SetActiveRecursively(_visible);
            }

            public bool Visible
            {
                get
                {
                    return _visible;
                }

                set
                {
                    if (_visible == value) return;
                    
                    _visible = value;
                    _go.SetActiveRecursively(_visible);
                }
            }

            public void SetTransparency(float transparency)
            {
                Color color = _sprite.Color;
                color.a = transparency;
			    _sprite.SetColor(color);
            }

            public void SetPosition(Vector3 pos)
            {
                _go.transform.position = pos;
            }
        }
    }
}
