/*
 * Hooks its own UIButton so that a click opens the legal page in the browser; clicks do nothing
 * until GoPrivacy is called, as Options.Init does.
 */
using UnityEngine;
using static AJavaTools;

public class OptionsPrivacy : MonoBehaviour
{
    public OptionsPrivacy() {}
	
	public void GoPrivacy()
	{
		UIButton button = gameObject.GetComponent<UIButton>();

        if(null == button)
        {
			Debug.Log("OptionsPrivacy script can not find own button");
            return;
        }

        GUIUtils.HookButton(button, OnClick);
	}

    void OnClick()
    {
        Application.OpenURL("http://www.publisher.example/legal");
    }
}
