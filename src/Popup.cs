/*
 * A generic popup component. Awake finds the title, custom text, close and OK buttons by child
 * name and routes both button actions to Close. Start hooks the buttons so that a press invokes
 * whatever handlers the public actions hold at that moment, and OnDestroy unhooks them. Close
 * destroys or hides the popup according to CloseBehaviour and then raises OnClosed.
 */
using System;
using UnityEngine;

public class Popup : MonoBehaviour
{
	public System.Action OnClosed;
	public System.Action OnOKButtonPressed;
	public System.Action OnCloseButtonPressed;
	
	public UIButton       OKButton { get; private set; }
	private SpriteText     _title;
	private SpriteText     _customText;
	private UIButton       _closeButton;
	
	[HideInInspector]
	public CloseType CloseBehaviour = CloseType.DESTROY;
	
	private void Awake()
	{
	    // Close is added first, so it runs before handlers added later; Unity defers Destroy to
	    // the end of the frame, so those handlers still run.
	    OnCloseButtonPressed += Close;
	    OnOKButtonPressed    += Close;
		
		_title = Utils.FindComponent<SpriteText>(transform, "TitleText");
		_customText = Utils.FindComponent<SpriteText>(transform, "CustomText");
		_closeButton = Utils.FindComponent<UIButton>(transform, "CloseButton");
		OKButton = Utils.FindComponent<UIButton>(gameObject, "OKButton");
    }
	
	private void Start()
	{
		//Make visible button collider for all popups
		Transform shadow = transform.FindChild("Shadow");
		// Moves the shadow to world x and y zero, keeping its depth.
		shadow.position = new Vector3(0, 0, shadow.position.z);

		if(OKButton != null)
			GUIUtils.HookButton(OKButton, () => {OnOKButtonPressed();});
		
		if(_closeButton != null)
			GUIUtils.HookButton(_closeButton, () => {OnCloseButtonPressed();});
    }
	
	private void OnDestroy()
	{
		if(OKButton != null)
			GUIUtils.UnHookButton(OKButton);
		
		if(_closeButton != null)
			GUIUtils.UnHookButton(_closeButton);
	}
	
	public void AddContent(Transform content)
	{
		if(content != null)
		{
			content.parent = transform;
			content.localPosition = Vector3.zero;
		}
	}
	
	public void SetTitle(string titleText)
	{
		// An empty title hides the title object; any other text reactivates it and sets the text.
		if(titleText == string.Empty)
		{
			_title.gameObject.SetActiveRecursively(false);
		}
		else
		{
			_title.gameObject.SetActiveRecursively(true);
			_title.Text = titleText;
		}
	}
	
	public void SetCustomText(string text)
	{
	    _customText.Text = text;
	}
	
	public void RemoveOKButton()
	{
		if(OKButton != null)
			GameObject.Destroy(OKButton.gameObject);
    }
	
	public void RemoveCloseButton()
	{
		if(_closeButton != null)
			GameObject.Destroy(_closeButton.gameObject);
    }
	
	public void Show()
	{
		GUIUtils.MakeVisible(gameObject);
	}
	
	public void Hide()
	{
		GUIUtils.MakeInvisible(gameObject);
	}
	
	public void Close()
	{
		// With NONE the popup is neither destroyed nor hidden, but OnClosed still fires.
		switch(CloseBehaviour)
		{
			case CloseType.DESTROY:
				Destroy(gameObject);
				break;
			case CloseType.HIDE:
				Hide();
				break;
		}
	        
		if(OnClosed != null)
		{
			OnClosed();
		}
	}
	
	public enum CloseType {NONE, HIDE, DESTROY}
}
