/*
 * Shows spawned and total enemy waves through a localized format string, only in missions flagged
 * IsEndlessSpecial. The renderer stays off until the world is ready; on the first ready frame the
 * object either removes itself or initializes, and after that the label is rewritten only when the
 * spawned-wave count changes.
 */
using UnityEngine;

[RequireComponent(typeof(LocalizationComponent))]
public class HUD_WavesCounter : MonoBehaviour
{
    private bool _inited;
    private int _wavesTotal;
    private int _wavesSpawned;
    private LocalizationComponent _localization;

    void Awake()
    {
        _localization = GetComponent<LocalizationComponent>();
        _inited = false;
        // Hidden until Init confirms the mission type.
        gameObject.renderer.enabled = false;
    }

    private void Init()
    {
        // −1 makes the first Update write the label unless WavesSpawned itself reports −1.
        _wavesSpawned = -1;
        _wavesTotal = World.EnemiesManager.GetWaveSetForActiveMission().Waves.Length;

        gameObject.renderer.enabled = true;
    }
    
    private void Update()
    {   
        if (!World.Ready) return;
        
        if (!_inited)
        {
            // Decided once, on the first ready frame; in other missions the counter object is
            // destroyed.
            if (!Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                DestroyImmediate(gameObject);
                return;
            }
            else
            {
                Init();
                _inited = true;
            }
        }

        int wavesSpawned = World.EnemiesManager.WavesSpawned;
        if (_wavesSpawned != wavesSpawned)
        {
            _wavesSpawned = wavesSpawned;
            UpdateWavesCounter();
        }
    }

    void UpdateWavesCounter()
    {
        _localization.SetStringFormat(_localization.Id, _wavesSpawned, _wavesTotal);
    }
}
