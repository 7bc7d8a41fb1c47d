/*
 * Manages stacked popup windows that all share one static parent transform, with each new window
 * placed one THICKNESS step nearer than the last; in missions that parent hangs under the HUD
 * camera, shifted by HUD_SHIFT. A state machine driven from Update slides a window in from off
 * screen, or snaps it into place when GUI effects are off. It waits on optional predicates before
 * opening or closing, and on closing it shifts the windows in front back and destroys itself. Each
 * frame the parent's first child picks the topmost open window and sets AmIOnTop on every window.
 * Init must run after instantiation to hook the close and OK buttons, which act only while the
 * window is Open.
 */
using System;
using UnityEngine;

public class PopupWindow : MonoBehaviour
{
	private static readonly float FAR             = 700;
	private static readonly float HUD_SHIFT       = -150;
	public static readonly  float THICKNESS       = 50;

	private static Transform _parent = null;

	private System.Action   _onOnTopDelegate   = null;
	public void AddOnOnTopDelegate(System.Action deleg)
	{
		_onOnTopDelegate   += deleg;
	}

	public void RemoveOnOnTopDelegate()
	{
		// Replaces the delegate with an empty lambda, so every previously added handler is
		// dropped.
		_onOnTopDelegate   = () => {};
	}

	private bool            _amIOnTop;
	public bool AmIOnTop
	{
		get { return _amIOnTop;  }
		set
		{
			// Fires the on-top delegate only when the value changes from false to true.
			if(value == _amIOnTop)
				return;
			_amIOnTop = value;
			if(_amIOnTop)
				if(_onOnTopDelegate != null)
					_onOnTopDelegate();
		}
	}

	private UIButton        _okButton;
	private UIButton        _closeButton;
	private UIButton        _shadowButton;

	private System.Action   _onOKDelegate      = null;
	public void AddOnOKDelegate(System.Action deleg)
	{
		_onOKDelegate      += deleg;
	}

	public void RemoveOnOKDelegate(System.Action deleg)
	{
		_onOKDelegate      -= deleg;
	}

	public void RemoveOnOKDelegates()
	{
		// Clears all OK handlers, including the default Close.
		_onOKDelegate      = () => {};
	}

	private System.Action   _onCloseDelegate      = null;
	public void AddOnCloseDelegate(System.Action deleg)
	{
		_onCloseDelegate   += deleg;
	}

	public void RemoveOnCloseDelegate(System.Action deleg)
	{
		_onCloseDelegate   -= deleg;
	}

	private System.Action   _onClosePressedDelegate;
	public void AddOnClosePressedDelegate(System.Action deleg)
	{
		_onClosePressedDelegate += deleg;
	}

	public void RemoveOnClosePressedDelegate(System.Action deleg)
	{
		_onClosePressedDelegate -= deleg;
	}

	public void RemoveOnClosePressedDelegates()
	{
		_onClosePressedDelegate = () => {};
	}
	
	public AudioClip MoveWindowSound = null;
	
	public void SetOnOKDelegate(System.Action deleg)
	{
		_onOKDelegate      = deleg;
	}
	
	private GameObject _currency;
	
	/// <summary>
	/// Swapping local positions, depth included, also swaps the two windows' stacking order.
	/// </summary>
	public static void ExchagnePopups(PopupWindow popup1, PopupWindow popup2)
	{
	    Vector3 tmp = popup1.transform.localPosition;
	    popup1.transform.localPosition = popup2.transform.localPosition;
	    popup2.transform.localPosition = tmp;
	}
	
	public enum DefferredState
	{
		NoState,
		AwaitsToOpen,
		Opening,
		Open,
		AwaitsToClose,
		Closing
	}
	
	public delegate bool WaitingFor();
	
	public enum MoveingType
	{
		LeftToRight,
		RightToLeft,
		TopToBottom,
		BottomToTop
	}
	
    private DefferredState _defferredState = DefferredState.NoState;
	
	private WaitingFor     _waitingForClose = null;
	public void SetDefferedClosing(WaitingFor waitingForClose)
	{
		_waitingForClose = waitingForClose;
	}
	
	private WaitingFor     _waitingForOpen = null;
		
	public void SetDefferedOpening(WaitingFor waitingForOpen, MoveingType openFrom)
	{
	    _waitingForOpen = waitingForOpen;
		// Init sets Open, so this call must come after Init to put the window back into the
		// waiting state.
		_defferredState = DefferredState.AwaitsToOpen;
		
		var camera = UnityEngine.Camera.mainCamera;
	    // The screen's top-right corner in world space, doubled; each case puts the window at that
	    // x or y coordinate with the sign the case chooses, zero on the other axis, and keeps its
	    // depth.
	    var offScreenPosition = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, 0)) * 2;
		
	    switch(openFrom)
		{
			case MoveingType.RightToLeft:
				gameObject.transform.localPosition = new Vector3(-offScreenPosition.x, 0, gameObject.transform.localPosition.z);
				break;
			case MoveingType.LeftToRight:
				gameObject.transform.localPosition = new Vector3( offScreenPosition.x, 0, gameObject.transform.localPosition.z);
				break;
			case MoveingType.TopToBottom:
				gameObject.transform.localPosition = new Vector3(0,  offScreenPosition.y, gameObject.transform.localPosition.z);
				break;
            case MoveingType.BottomToTop:
				gameObject.transform.localPosition = new Vector3(0, -offScreenPosition.y, gameObject.transform.localPosition.z);
				break;
		}
	}
	
	private UnityEngine.Camera _camera
	{
		get
		{
			// The HUD camera is found in Awake and only in missions.
			return GUIUtils.IsInMission ? _hudCamera : UnityEngine.Camera.main;
		}
	}
	
    public bool IsOpen()
	{
		return _defferredState == DefferredState.Open;
    }
	
	public bool IsOpening()
	{
		return _defferredState == DefferredState.Opening;
	}
	
	public bool IsAwaitsToClose()
	{
		return _defferredState == DefferredState.AwaitsToClose;
	}
	
	private float _far
	{
		get
		{
            float result = FAR;
			
            if(GUIUtils.IsInMission)
				result += HUD_SHIFT;
			
            return result;
		}
	}
	
	private float _currentNear
	{
		get
		{
			// Awake parents the window before reading this, so the count includes the window
			// itself: outside a mission the first window gets 700 - 50 * 0.5 = 675 and the second
			// 625; in a mission the first gets 525.
			return _far - THICKNESS * (GetPopupsCount() - 0.5f);
        }
	}
	
	private void UpdateDefferredMoving()
	{
		if(_defferredState == DefferredState.AwaitsToOpen)
		{
			// A missing predicate opens at once; otherwise the window waits until the predicate
			// returns true.
			if(_waitingForOpen == null || _waitingForOpen())
			{
				_defferredState = DefferredState.Opening;
				if(null != MoveWindowSound && Singleton.Quality.GUIEffects)
					Singleton.Sound.Play(MoveWindowSound);
			}
		}
		
		if(_defferredState == DefferredState.Opening)
		{
			if(!Singleton.Quality.GUIEffects)
			{
				gameObject.transform.localPosition = new Vector3(0, 0, gameObject.transform.localPosition.z);
				_defferredState = DefferredState.Open;
			}
			else
			{
				Vector3 currentPosition = gameObject.transform.localPosition;
				Vector3 destinationPosition = new Vector3(0, 0, gameObject.transform.localPosition.z);
				
				// Moves 20% of the remaining distance each frame, for example x from 1000 to 800
				// to 640, and snaps into place once within 1 unit.
				Vector3 newPosition = (currentPosition * 4 + destinationPosition) * 0.2f;
				
				if(1f > Vector3.Distance(newPosition, destinationPosition))
				{
					newPosition = destinationPosition;
					_defferredState = DefferredState.Open;
				}
				
				gameObject.transform.localPosition = newPosition;
			}
		}
	
		if(_defferredState == DefferredState.AwaitsToClose)
		{
			if(_waitingForClose == null || _waitingForClose())
			{
				_defferredState = DefferredState.Closing;
			}
		}
		
		if(_defferredState == DefferredState.Closing)
		{
			// Every window with a smaller z than this one, meaning in front of it, moves back one
			// THICKNESS step to close the gap; this window itself is not moved.
			if(GetPopupsCount() > 1)
			{
				for(int i = 0; i < GetPopupsCount(); i++)
				{
					Transform tr = _parent.GetChild(i);
					
					if(tr.localPosition.z < transform.localPosition.z)
						tr.localPosition += new Vector3(0, 0, THICKNESS);
				}
			}
				
			if(gameObject != null)
				GameObject.Destroy(gameObject);
		}
	}
	
	private void Update()
	{
		UpdateDefferredMoving();
		UpdateOnTopEvents();
    }
	
	public void SetAsRegular()
	{
		transform.FindChild("InMission").gameObject.SetActiveRecursively(false);
	}
	
	public void UpdateCurrency()
	{
	    if(!GUIUtils.IsInMission)
	        return;
		MulticurrencyWidget currency = Utils.FindComponent<MulticurrencyWidget>(_currency, "Currency");
		currency.SetValues(Singleton.Player.SoftCurrency, Singleton.Player.HardCurrency);
    }
	
	public void Init()
	{
		_shadowButton = Utils.FindComponent<UIButton>(gameObject, "Shadow");
		//Make visible button collider for all popups
		Transform shadow = transform.FindChild("Shadow");
		if(shadow != null)
			shadow.position = new Vector3(0, 0, shadow.position.z);

		// Close is the default close-press action; AddOnClosePressedDelegate adds handlers after
		// it.
		_onClosePressedDelegate = Close;
	
		_closeButton = Utils.FindComponent<UIButton>(gameObject, "CloseButton");
		GUIUtils.HookButton(_closeButton, () =>
		{
			// Presses during waiting, sliding or closing are ignored.
			if(_defferredState != DefferredState.Open)
				return;
			_onClosePressedDelegate();
		});
	
		_okButton = Utils.FindComponent<UIButton>(gameObject, "OKButton");
		GUIUtils.HookButton(_okButton, OnOK);
	
		// Assignment drops any OK handler added before Init, so callers add their handlers after
		// calling Init.
		_onOKDelegate = Close;
	
		if(GUIUtils.IsInMission)
		{
			_currency = Utils.FindObject(gameObject, "CurrencyParent");
			Singleton.Player.AddCurrencyChangedDelegate(UpdateCurrency);
		}
		
		_defferredState = DefferredState.Open;
		
		// Without GUI effects the sound would never play, so the clip is destroyed and the field
		// cleared.
		if(!Singleton.Quality.GUIEffects && null != MoveWindowSound)
		{
		    GameObject.DestroyImmediate(MoveWindowSound, true);
		    MoveWindowSound = null;
		}
	}
	
	private int GetPopupsCount()
	{
		if(_parent == null)
			return 0;

		return _parent.childCount;
	}	
	
	private Camera _hudCamera;
	
	public void Show()
	{
        SetLayer(GUIUtils.IsInMission? "HUD" : "GUI");
    }
	
	public void Hide()
	{
        SetLayer("Invisible");
    }
	
	private void SetLayer(string layerName)
	{
        int layer = LayerMask.NameToLayer(layerName);
        // Includes inactive children, so hidden parts change layer as well.
        foreach (Renderer rend in gameObject.GetComponentsInChildren<Renderer>(true))
        {
            if (rend.gameObject.layer != layer)
                rend.gameObject.layer = layer;
        }
    }
	
	private void Awake()
	{
		if(GUIUtils.IsInMission)
		{
		    _hudCamera = GameObject.Find("HUD_Camera").GetComponent<Camera>();
		}

		if(_parent == null)
		{
			// The first window creates the shared parent; it stays in the static field for later
			// windows.
			GameObject newPopupParent = new GameObject("Popup parent");
			_parent = newPopupParent.transform;
			
			if(GUIUtils.IsInMission)
			{
				GameObject offset = new GameObject("Popup parent Offset");
				Transform parentForParent = offset.transform;
				parentForParent.parent = GameObject.Find("HUD_Camera").transform;
				
				parentForParent.position += new Vector3(0, 0, HUD_SHIFT);
				
				_parent.parent = parentForParent;
				_parent.localPosition = Vector3.zero;
			}
		}
		
        transform.parent = _parent;
        transform.localPosition = new Vector3(0, 0, _currentNear);
		
		// When the new depth reaches the camera's near clip distance, the whole stack is pushed
		// THICKNESS further along z.
		if(_currentNear <= _camera.near)
			_parent.position += new Vector3(0,0,THICKNESS);
    }
	
	void OnDisable()
	{   
	    if(_parent != null)
		{   
	        if(_parent.position.z > 0)
	        {
	            _parent.position -= new Vector3(0, 0, THICKNESS);
	        }
	    }
    }
	
	void UpdateOnTopEvents()
	{
		int popupsCount = GetPopupsCount();
		if (popupsCount <= 0)
			return;
		// Only the parent's first child runs the scan, so it happens once per frame for the whole
		// stack.
		if (transform != _parent.GetChild(0))
			return;
		
		float? maxZ = null;
		PopupWindow topmost = null;
		for (int i = 0; i < popupsCount; i++)
		{
			var p = _parent.GetChild(i).GetComponent<PopupWindow>();
			if (p.IsOpen() || p.IsOpening())
			{
				// Keeps the smallest z among open or opening windows, for example 625 over 675; on
				// a tie the first one found stays.
				if (maxZ != null && !(maxZ > p.transform.localPosition.z))
					continue;
				maxZ = p.transform.localPosition.z;
				topmost = p;
			}
		}
		
		for (int i = 0; i < popupsCount; i++)
		{
			PopupWindow window = _parent.GetChild(i).GetComponent<PopupWindow>();
			if (window != null) //must be always true, over-paranoid.
				window.AmIOnTop = window == topmost;
		}
	}
	
	public void SetTitle(string titleText)
	{
		GameObject title = transform.FindChild("Title").gameObject;
		
		// An empty title hides the Title object; other text is set without reactivating it.
		if(titleText == string.Empty)
		{
			title.gameObject.SetActiveRecursively(false);
		}
		else
		{	
        	Utils.FindComponent<SpriteText>(title, "TitleText").Text = titleText;
		}
	}
	
	public void SetCustomText(string text)
	{
        Utils.FindComponent<SpriteText>(gameObject, "CustomText").Text = text;
    }
	
	public void MoveOKButtonBy(float dx, float dy, float dz)
	{
		_okButton.gameObject.transform.localPosition += new Vector3(dx, dy, dz);
	}
	
	public void RemoveOKButton()
	{
		GameObject.Destroy(_okButton.gameObject);
	}
	
	public void RemoveCloseButton()
	{
		GameObject.Destroy(_closeButton.gameObject);
	}
	
	public void RemoveCurrency()
	{
	    if(_currency != null)
	    {
	        GameObject.Destroy(_currency.gameObject);
	        Singleton.Player.RemoveCurrencyChangedDelegate(UpdateCurrency);
		}
	}
	
	public void Close()
	{
		// Only requests closing; Update closes the window once the closing predicate, if any,
		// allows it.
		_defferredState = DefferredState.AwaitsToClose;
	}
	
	private void OnDestroy()
	{
		if(GUIUtils.IsInMission)
		{
			Singleton.Player.RemoveCurrencyChangedDelegate(UpdateCurrency);
		}

		// Close handlers run on destruction whatever the cause, not only after Close.
		if(_onCloseDelegate != null)
		    _onCloseDelegate();
		
        if(_currency != null)
        {
	        Singleton.Player.RemoveCurrencyChangedDelegate(UpdateCurrency);	
		}
	}
	
	private void OnOK()
	{
		if(_defferredState != DefferredState.Open)
			return;
		if(_onOKDelegate != null)
			_onOKDelegate();
	}

	public void SetShadowBlack()
	{
		if(_shadowButton != null)
		{
			_shadowButton.SetColor(Color.black);
		}
	}
}
