/*
 * Drives the mission countdown HUD. Each frame it updates a ring of 12 sector objects from the
 * normalized remaining time and rewrites the mm:ss label when the whole second changes. In the
 * last 30 seconds, when the objective allows it, it turns the label red, makes it breathe and
 * loops an alert sound. It can also run a short shrinking pulse on the label when time is added.
 * In the standalone "HUD" scene it counts down a simulated 33 seconds instead of reading the
 * objective.
 */
using UnityEngine;

public class HUD_MissionTime : MonoBehaviour
{
	private const int   ALERT_TIME_SECONDS    = 30;
	private const float BLINK_PERIOD          = 1f;
	private const float BLINK_AMPLITUDE       = 0.1f;
	private const int   SECTORS_NUM           = 12;

	private const float ADDTIME_PULSE_DELAY     = 0.4f;
	private const float ADDTIME_PULSE_AMPLITUDE = 1.2f;
	private const float ADDTIME_GHOSTTEXT_DELAY = 2f;
	private const float ADDTIME_GHOSTTEXT_FLYHEIGHT = 10f;

	public AudioClip    AlertSound;

	SpriteText _missionTimeLabel;
	/// <summary>
	/// Starts at int.MaxValue so the first frame always writes the label. Once it goes negative,
	/// Update stops touching the label and the alert.
	/// </summary>
	int        _cachedSeconds;
	/// <summary>
	/// Zero means no alert is running; otherwise it holds the Time.time at which the blink phase
	/// started.
	/// </summary>
	float      _alertStartTime;
	bool       _devMode = false;
	float      _simulatedTime;

	GameObject[] sectors;

	float _currentAddTimePulseStage = 0f;
	bool _addTimePulseEnable = false;

	private	HUD_Controls       _HUD;
	public  bool               Visible { set { gameObject.SetActiveRecursively(value); }}

    void Awake()
    {
        _devMode = Application.loadedLevelName.Equals("HUD");
		_HUD = FindObjectOfType(typeof(HUD_Controls)) as HUD_Controls;
        _simulatedTime = 33;
        _missionTimeLabel = Utils.FindComponent<SpriteText>(transform, "TimerLabel");
        _cachedSeconds = int.MaxValue;
		_alertStartTime = 0;

        sectors = new GameObject[SECTORS_NUM];
        var sectorsTransform = transform.Find("Sectors");
        for (int i = 0; i < SECTORS_NUM; i++)
        {
            // Children are stored in reverse, so sectors[0] is the last child under "Sectors".
            sectors[i] = sectorsTransform.GetChild(SECTORS_NUM - i -1).gameObject;
        }
    }
    

    public void StopTimerSound()
	{
		_HUD.StopSound(AlertSound);
	}

	public void StartTimerSound()
	{
		_HUD.PlaySound(AlertSound, true);
	}

    public bool IsTimerSoundPlayed()
    {
        return _HUD.IsSoundPlaying(AlertSound);
    }



	/// <summary>
	/// Restarts the pulse from full size. The text argument is not read, and nothing happens when
	/// GUI effects are off in quality settings.
	/// </summary>
	public void DrawAddTimeEffect(string pulseText)
	{
		if (!Singleton.Quality.GUIEffects)
			return;
		_currentAddTimePulseStage = 0;
		_addTimePulseEnable = true;
	}

	private void RefreshAddTimeEffects()
	{
		if (_addTimePulseEnable)
		{
			_currentAddTimePulseStage += Time.deltaTime;
			if (_currentAddTimePulseStage >= ADDTIME_PULSE_DELAY)
			{
				_currentAddTimePulseStage = ADDTIME_PULSE_DELAY;
				_addTimePulseEnable = false;
			}

			// Scale shrinks linearly from 2.2 to 1 over 0.4 s. For example, 0.2 s into the pulse
			// it is 1 + 0.5 * 1.2 = 1.6.
			_missionTimeLabel.transform.localScale = new Vector3(1f + (1f - _currentAddTimePulseStage/ADDTIME_PULSE_DELAY)*ADDTIME_PULSE_AMPLITUDE, 1f + (1f - _currentAddTimePulseStage/ADDTIME_PULSE_DELAY)*ADDTIME_PULSE_AMPLITUDE, 1f);
			if (!_addTimePulseEnable)
			{
				_missionTimeLabel.transform.localScale = Vector3.one;
			}
		}
	}

    void Update()
    {
        if (_devMode)
        {
            _simulatedTime -= Time.deltaTime;
        }
        else if (!World.Ready)
        {
            return;
        }

        if (Singleton.Objective == null && !_devMode)
        {
            return;
        }

		RefreshAddTimeEffects();

        var totalMissionTime = _devMode ? _simulatedTime : Singleton.Objective.MissionTime;
        var normalizedMissionTime = _devMode ? _simulatedTime / 33 : Singleton.Objective.GetMissionTimeNormalized();
        // For example, a normalized time of 0.5 gives 6, and sectors 0 to 6 stay active because
        // the test below uses <=.
        var sectorsToShow = Mathf.Clamp(Mathf.RoundToInt(normalizedMissionTime * SECTORS_NUM), 0, SECTORS_NUM);
	    for (var i = 0; i < SECTORS_NUM; i++)
        {
            sectors[i].active = (i <= sectorsToShow);
        }

        if (_cachedSeconds < 0)
            return;

        // Truncates toward zero, so 12.9 s shows as 00:12.
        int seconds = (int) totalMissionTime;

        if (_cachedSeconds != seconds)
        {
            _cachedSeconds = seconds;
            // 95 seconds is formatted as "01:35".
            _missionTimeLabel.Text = string.Format("{0:D2}:{1:D2}",_cachedSeconds/60,_cachedSeconds%60);
        }

        if (_cachedSeconds <= ALERT_TIME_SECONDS)
        {
            if ((Singleton.Objective != null) && Singleton.Objective.CanTimerBeAlerted())
            {
				// Runs once per alert start: it turns the label red, records the phase origin and
				// starts the looping sound.
				if (_alertStartTime == 0)
				{
					_missionTimeLabel.Color = Color.red;
					_alertStartTime = Time.time;
					_HUD.PlaySound(AlertSound, true);
				}

				// One full sine cycle per second, so the scale swings between 0.9 and 1.1.
				float angle = 2*Mathf.PI * (Time.time - _alertStartTime) / BLINK_PERIOD;
				_missionTimeLabel.transform.localScale = Vector3.one * (1f + BLINK_AMPLITUDE * Mathf.Sin(angle));

				// At zero or less, the label is snapped back to unit scale and the sound stops.
				if (_cachedSeconds <= 0)
				{
					_missionTimeLabel.transform.localScale = Vector3.one;
					_HUD.StopSound(AlertSound);
				}

				if (World.IsPaused)
				{
					_HUD.StopSound(AlertSound);
					// Clearing the start time means the next unpaused frame under 30 s restarts
					// the looping sound.
					_alertStartTime = 0;
				}
            }
        }
    }
}
