/*
 * Caches loaded unit models by asset path and records which animation events have been seen for
 * each clip. GetModel loads through AssetBundles on the first request and reuses the stored object
 * afterwards. CacheAnimationEvent and IsAnimationEventInCache share one set of event names per
 * clip. Init and OnMissionEnded both empty both caches, so models are loaded again after a mission
 * ends.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.AssetBundles;

public class UnitModelsCache
{
    private readonly Dictionary<string, Object> _models = new Dictionary<string, Object>();
    private readonly Dictionary<AnimationClip, HashSet<string>> _animationEvents = new Dictionary<AnimationClip, HashSet<string>>();

    public UnitModelsCache()
    {
    }

    public void Init()
    {
        _models.Clear();
        _animationEvents.Clear();
    }

    public Object GetModel(string path)
    {
        Object model;
        // A stored entry that is null, or a destroyed Unity object that compares equal to null,
        // triggers a fresh load instead of being returned.
        if (!_models.TryGetValue(path, out model) || model == null)
        {
            model = AssetBundles.Load(path);
            _models[path] = model;
        }
        return model;
    }

    public void CacheAnimationEvent(AnimationClip clip, string eventName)
    {
        HashSet<string> events;
        if (!_animationEvents.TryGetValue(clip, out events))
        {
            events = new HashSet<string>();
            _animationEvents[clip] = events;
        }
        events.Add(eventName);
    }

    public bool IsAnimationEventInCache(AnimationClip clip, string eventName)
    {
        HashSet<string> events;
        return _animationEvents.TryGetValue(clip, out events) && events.Contains(eventName);
    }

    public void OnMissionEnded()
    {
        _models.Clear();
        _animationEvents.Clear();
    }
}
