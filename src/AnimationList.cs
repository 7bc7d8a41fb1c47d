/*
 * Registry of AnimationDesc entries, indexed by id and also kept in the order they were added.
 */
using System.Collections.Generic;

public class AnimationList
{
    private readonly Dictionary<int, AnimationDesc> _byId = new Dictionary<int, AnimationDesc>();
    private readonly List<AnimationDesc> _all = new List<AnimationDesc>();

    public void Add(int id, string name, bool reverse)
    {
        AnimationDesc desc = new AnimationDesc(id, name, reverse);
        // A repeated id replaces the dictionary entry, but the old entry stays in the list and can
        // still be found by name.
        _byId[id] = desc;
        _all.Add(desc);
    }

    public AnimationDesc GetAnimationDesc(int id)
    {
        AnimationDesc desc;
        return _byId.TryGetValue(id, out desc) ? desc : null;
    }

    /// <summary>
    /// Linear search that returns the earliest added match, or null.
    /// </summary>
    public AnimationDesc GetAnimationDesc(string name, bool isReverse)
    {
        foreach (AnimationDesc desc in _all)
        {
            if (desc.name == name && desc.isReverse == isReverse)
            {
                return desc;
            }
        }
        return null;
    }
}
