/*
 * Hooks the assigned button so a tap starts the Play Games sign-in.
 */
using UnityEngine;

public class GGNBehavior : MonoBehaviour {
	
	public UIButton _ggnClick;
	
	void gLogin()
	{
            Zenmetor.Plugins.ASocial.PlayGameServices.SignIn();
	}

	void Start () {
		GUIUtils.HookButton(_ggnClick, gLogin, true);		
	}
	
}
