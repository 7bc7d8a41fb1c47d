/*
 * Shows a HUD message and drives its opacity. When IsLimitedTime is set, SetMessageText starts a
 * timer, and Update fades the text and background in and then out from the timer's progress; the
 * object is deactivated when the timer finishes. Otherwise the message stays fully opaque.
 */
using Zenmetor.Localization;
using UnityEngine;

public class HUD_InGameMessage : MonoBehaviour {
    private PackedSprite _background;
    private SpriteText _text;
    private ManualTimer _timer = new ManualTimer();

    public bool IsLimitedTime = true;

    public void SetMessageText(string message) {
        _text.Text = message;
        if (IsLimitedTime) {
            _timer.Start(Singleton.CommonConfig.InGameMessageTimeSec);
            _timer.OnTimerFinished = OnTimerFinished;
            GUIUtils.SetAlpha(_text, 0.0f);
            GUIUtils.SetAlpha(_background, 0.0f);
        } else {
            GUIUtils.SetAlpha(_text, 1.0f);
            GUIUtils.SetAlpha(_background, 1.0f);
        }
    }

    private void OnTimerFinished() {
        gameObject.SetActiveRecursively(false);
    }

    private void Awake() {
        _text = Utils.FindComponent<SpriteText>(transform, "MessageText");
        _text.maxWidth = 0; // turn off text wrapping, text won't exceed bounds
        _background = GetComponent<PackedSprite>();
    }

    public void Update() {
        if (!IsLimitedTime) {
            return;
        }

        // While time is effectively stopped the fade holds, which also keeps the division below
        // away from a near-zero divisor.
        if(Time.timeScale < 0.0001f) {
            return;
        }
        // Dividing the scaled delta by timeScale gives real elapsed time, so slow motion does not
        // stretch the message.
        _timer.Update(Time.deltaTime/Time.timeScale);
        float interp = Mathf.Min(_timer.GetProgress(), 1.0f);
        // Half a sine period fades in and then out: progress 0.5 gives sin(π/2) = 1, full opacity,
        // and progress 0 or 1 gives 0.
        float val = Mathf.Sin(interp * Mathf.PI);
        GUIUtils.SetAlpha(_text, val);
        GUIUtils.SetAlpha(_background, val);
    }

    public string GetLastText() {
        return _text.text;
    }
}
