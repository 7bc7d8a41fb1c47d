/*
 * Lazily loads audio clips from asset bundle paths by index and caches them. It can preload every
 * clip, unload the loaded ones, or return a random one.
 */
using UnityEngine;
using Zenmetor.AssetBundles;

public class SoundNameSet
{
    private readonly string[] _paths;
    private readonly AudioClip[] _clips;

    public SoundNameSet(params string[] paths)
    {
        _paths = paths;
        _clips = new AudioClip[paths.Length];
    }

    public void Preload()
    {
        for (int i = 0; i < _paths.Length; ++i)
        {
            GetClipByIndex(i);
        }
    }

    public void Unload()
    {
        for (int i = 0; i < _clips.Length; ++i)
        {
            if (_clips[i] != null)
            {
                Resources.UnloadAsset(_clips[i]);
                _clips[i] = null;
            }
        }
    }

    public int GetClipsCount()
    {
        return _paths.Length;
    }

    public AudioClip GetClipByIndex(int index)
    {
        if (_clips[index] == null)
        {
            // If the load yields nothing or an asset that is not an AudioClip, the slot stays null
            // and the next call tries again.
            _clips[index] = AssetBundles.Load(_paths[index]) as AudioClip;
        }
        return _clips[index];
    }

    public AudioClip GetRandomClip()
    {
        // The integer overload of Random.Range excludes the upper bound, so three paths give index
        // 0, 1 or 2. An empty set returns null.
        return _paths.Length > 0 ? GetClipByIndex(Random.Range(0, _paths.Length)) : null;
    }
}
