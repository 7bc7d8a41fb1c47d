/*
 * Finds a timer panel under the given transform; Show toggles the panel and SetTime writes the
 * time as mm:ss.
 */
using UnityEngine;

public class HUD_SpecialTimer
{
    SpriteText _text;
    GameObject _obj;

    public HUD_SpecialTimer(Transform transform)
    {
        if(null == transform)
            return;

        var t = Utils.FindTransform(transform, "BombTimer");
        _obj = t.gameObject;

        _text = Utils.FindComponent<SpriteText>(transform, "BombTimeLeft");
    }

    public void Show(bool isVisible)
    {
        if(null != _obj)
            _obj.SetActiveRecursively(isVisible);
    }

    public void SetTime(float timeSec)
    {
        if(null == _text)
            return;

        // Fractions are dropped, so 125.9 seconds shows as 02:05.
        int sec = (int)timeSec;
        int min = sec / 60;
        sec -= min*60;

        _text.Text = string.Format("{0:D2}:{1:D2}", min, sec);
    }
}
