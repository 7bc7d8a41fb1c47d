/*
 * Starts a scene load through one loader object that persists across the level change. When the
 * target scene matches the active mission's location, it also picks that mission's loading screen
 * path and hint. The object destroys itself once the scene is loaded.
 */
using UnityEngine;

public class Loading : MonoBehaviour
{
    public string SceneName { get; private set; }
    public string ScreenPath { get; private set; }
    public string Hint { get; private set; }

    public static void Load(string sceneName)
    {
        // Reuses an existing loader so repeated calls don't create extra objects;
        // DontDestroyOnLoad keeps a new one alive through the level change.
        Loading loading = (Loading)FindObjectOfType(typeof(Loading));
        if (loading == null)
        {
            GameObject go = new GameObject("Loading");
            DontDestroyOnLoad(go);
            loading = go.AddComponent<Loading>();
        }
        loading.Show(sceneName);
    }

    private void Show(string sceneName)
    {
        SceneName = sceneName;
        ScreenPath = null;
        Hint = string.Empty;
        MissionManager missions = Singleton.MissionManager;
        LocationInfo location = missions.ActiveMission != null ? missions.GetActiveMissionLocationInfo() : null;
        if (location != null && location.Scene == sceneName)
        {
            ScreenPath = missions.GetCurrentLoadingScreenPath();
            Hint = missions.GetCurrentLoadingScreenHint();
        }
        Debug.Log("Loading: " + sceneName + (ScreenPath != null ? " (" + ScreenPath + ") " + Hint : string.Empty));
        Application.LoadLevel(sceneName);
    }

    private void Update()
    {
        // The object is destroyed only once the target scene is the loaded level, so it lasts
        // through the whole transition.
        if (Application.loadedLevelName == SceneName)
        {
            Destroy(gameObject);
        }
    }
}
