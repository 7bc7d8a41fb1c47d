/*
 * Shows a challenge name with a completed caption and a background, fading all three in and back
 * out over a configured time, then deactivating the object. Awake makes them transparent,
 * SetChallengeName sets the text and starts the timer, and Update drives the alpha from the
 * timer's progress.
 */
using UnityEngine;

/// <summary>
/// Manages animation and display of in-game messages.
/// </summary>
public class HUD_ChallengeCompleteMessage : MonoBehaviour
{
	private PackedSprite _background;
	private SpriteText _completedText;
	private SpriteText _text;
    private readonly ManualTimer _timer = new ManualTimer();

    /// <summary>
    /// Sets up and runs message animation.
    /// </summary>
    /// <param name="name">Localized message.</param>
    public void SetChallengeName(string name)
    {
        _text.Text = name.ToUpper();
        _timer.Start(Singleton.CommonConfig.InGameMessageTimeSec);
        _timer.OnTimerFinished = OnTimerFinished;
    }

    private void OnTimerFinished()
    {
        gameObject.SetActiveRecursively(false);
    }

    private void Awake()
	{
		_text = Utils.FindComponent<SpriteText>(transform, "ChallengeName");
		GUIUtils.SetAlpha(_text, 0);
		_completedText = Utils.FindComponent<SpriteText>(transform, "ChallengeCompletedText");
		GUIUtils.SetAlpha(_completedText, 0);
		_background = GetComponent<PackedSprite>();
		GUIUtils.SetAlpha(_background, 0);
    }

    /// <summary>
    /// Updates message animation.
    /// </summary>
    public void Update()
    {
        // Skips updates while the time scale is near zero, which also avoids dividing by it.
        if (Time.timeScale < 0.001f)
            return;

        // Dividing by timeScale turns scaled delta back into real seconds, so the message keeps
        // its real-time length during slow motion.
        _timer.Update(Time.deltaTime / Time.timeScale);
        float progress = _timer.GetProgress();

        if (progress > 1)
            progress = 1;

        // sin(pi*p) is 0 at the start, 1 halfway and 0 again at the end.
        float alpha = Mathf.Sin(progress*Mathf.PI);
        GUIUtils.SetAlpha(_text, alpha);
        GUIUtils.SetAlpha(_completedText, alpha);
        GUIUtils.SetAlpha(_background, alpha);
    }
}
