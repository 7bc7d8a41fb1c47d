/*
 * Base for GUI screens, driven by a manager through ShowScreen, HideScreen and UpdateScreen.
 * Subclasses override the OnShow, OnHide and OnUpdate hooks and the Name and Bottom properties.
 */
using UnityEngine;

public class ScreenBase : MonoBehaviour
{
    public enum BottomType
    {
        LIGHT,
        HEAVY
    }

    public virtual string Name
    {
        get { return GetType().Name; }
    }

    public virtual BottomType Bottom
    {
        get { return BottomType.LIGHT; }
    }

    public bool IsShown { get; private set; }

    protected virtual void OnShow()
    {
    }

    protected virtual void OnHide()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    public void ShowScreen()
    {
        gameObject.SetActive(true);
        IsShown = true;
        OnShow();
    }

    public void HideScreen()
    {
        // OnHide runs only on a change from shown to hidden, so hiding twice or hiding a
        // never-shown screen skips it.
        if (IsShown)
        {
            OnHide();
        }
        IsShown = false;
        gameObject.SetActive(false);
    }

    public void UpdateScreen()
    {
        if (IsShown)
        {
            OnUpdate();
        }
    }
}
