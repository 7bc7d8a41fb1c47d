/*
 * Builds a share button at runtime under a parent, on the parent's layer; a null parent gives
 * null. Create adds a UIButton hooked through GUIUtils to OnTap. OnTap calls the supplied
 * callback, and when it returns true the button unhooks itself and moves to the invisible layer,
 * so it stops responding after one success. OnDestroy unhooks it.
 */
using System;
using UnityEngine;

public class FacebookShareButton : MonoBehaviour
{
    private Func<bool> _onPressed;
    private UIButton _button;

    public static FacebookShareButton Create(Transform parent, Func<bool> onPressed)
    {
        if (parent == null)
        {
            return null;
        }

        GameObject buttonObject = new GameObject("FacebookShareButton");
        buttonObject.transform.parent = parent;
        buttonObject.transform.localPosition = Vector3.zero;
        buttonObject.layer = parent.gameObject.layer;

        FacebookShareButton shareButton = buttonObject.AddComponent<FacebookShareButton>();
        shareButton._onPressed = onPressed;
        shareButton._button = buttonObject.AddComponent<UIButton>();
        GUIUtils.HookButton(shareButton._button, shareButton.OnTap);
        return shareButton;
    }

    void OnDestroy()
    {
        GUIUtils.UnHookButton(_button);
    }

    private void OnTap()
    {
        if (_onPressed == null)
        {
            return;
        }

        if (_onPressed())
        {
            GUIUtils.UnHookButton(_button);
            GUIUtils.MakeInvisible(gameObject);
        }
    }
}
