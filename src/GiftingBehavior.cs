/*
 * Hooks the assigned button to open gifting, or a no-network popup instead when the network is
 * unreachable.
 */
using UnityEngine;

public class GiftingBehavior : MonoBehaviour {
	
	public UIButton _giftClick;
	
	void Start () {
		GUIUtils.HookButton(_giftClick, () => 
		{
            if (!Utils.IsNetworkReachable())
            {
                GUIUtils.CreateNoNetworkPopup();
            }
            else
            {
                Zenmetor.Plugins.AAds.Gifting.Launch();
            }
		}, true);		
	}
	
}
