/*
 * Controls one row of up to three star groups, found by name as StarsGroup1 to StarsGroup3. Awake
 * collects their StarGroup components into a list and caches each group's GameObject and FrameGlow
 * child. The first Update then records the groups' local positions and their parent's, which
 * SetGroupsBIG later scales from. Star counts are spread over the groups in order, and
 * SetMaxGroupsCount trims the list so that lookups and counts ignore trailing groups.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarLine : MonoBehaviour
{
    public const int GROUPS_COUNT = 3;
    public const int STARS_COUNT = 15;

    private List<StarGroup> _starGroups = new List<StarGroup>();

    private GameObject _group1Object;
    private GameObject _group2Object;
    private GameObject _group3Object;

    private bool    _defOffsetsEnable = false;   
    private Vector3 _defGroup1Offset;
    private Vector3 _defGroup2Offset;
    private Vector3 _defGroup3Offset;
    private Vector3 _defGroupParent1Offset;

    private GameObject _glow1Object;
    private GameObject _glow2Object;
    private GameObject _glow3Object;
    

    private void Awake()
    {
        for( int i = 1; i <= GROUPS_COUNT; ++i )
        {
            var starGroup = Utils.FindComponent<StarGroup>( transform, "StarsGroup" + i, true );
            _starGroups.Add( starGroup );
        }

        // Cached apart from _starGroups, so the glow and enlarge effects still touch all three
        // groups after SetMaxGroupsCount trims the list.
        _group1Object = transform.FindChild("StarsGroup1").gameObject;
        _group2Object = transform.FindChild("StarsGroup2").gameObject;
        _group3Object = transform.FindChild("StarsGroup3").gameObject;

        _glow1Object = transform.FindChild("StarsGroup1/FrameGlow").gameObject;
        _glow2Object = transform.FindChild("StarsGroup2/FrameGlow").gameObject;
        _glow3Object = transform.FindChild("StarsGroup3/FrameGlow").gameObject;
    }

    void Update()
    {
        if( !_defOffsetsEnable )
            InitOffsets(); 
    }

    /// <summary>
    /// Runs on the first Update rather than in Awake, so a localPosition assigned to this line
    /// after instantiation is what gets recorded. Group 1's parent is this transform, since
    /// FindChild with a plain name returns a direct child.
    /// </summary>
    private void InitOffsets()
    {
        _defGroup1Offset = _group1Object.transform.localPosition;
        _defGroup2Offset = _group2Object.transform.localPosition;
        _defGroup3Offset = _group3Object.transform.localPosition;
        _defGroupParent1Offset = _group1Object.transform.parent.localPosition;

        _defOffsetsEnable = true;
    }

    public StarState GetStar( int groupnum, int starnum)
    {
        // Returns null for a group index past the trimmed list, which lets callers loop over three
        // groups however many remain.
        if( groupnum >= _starGroups.Count )
        {
            return null;
        }

        return _starGroups[groupnum].GetStar(starnum);
    }

    public int StarsCount
    {
        get
        {
            int count = 0;
            foreach( StarGroup group in _starGroups )
            {
                count += group.StarsCount;
            }

            return count;
        }
    }

    public void SetStarsCount( int count )
    {
        foreach( StarGroup group in _starGroups )
        {
            // With N = StarGroup.STARS_COUNT, a count above N gives N % count, which is N itself,
            // so the group is filled. For example, count 2N + 1 fills two groups with N each and
            // puts 1 in the third; the clamp to zero leaves any later groups at 0.
            if( count > StarGroup.STARS_COUNT )
            {
                group.SetStarsCount( StarGroup.STARS_COUNT % count );
            }
            else
            {
                group.SetStarsCount( count );
            }
            
            count -= StarGroup.STARS_COUNT;

            if( count <= 0 )
            {
                count = 0;
            }
        }
    }

    public void SetMaxGroupsCount(int count)
    {
        // Removes trailing groups from the list only; their objects stay in the scene. A count
        // above the current list size makes the range length negative, and RemoveRange throws.
        _starGroups.RemoveRange(count, _starGroups.Count - count);
    }
 
    public void SetGlowTransparent(float transparent)
    {
        SetGlowTransparent(_glow1Object, transparent);
        SetGlowTransparent(_glow2Object, transparent);
        SetGlowTransparent(_glow3Object, transparent);
    }

    public void SetGroupsBIG(float state)
    {
        // Does nothing until the first Update has recorded the default offsets.
        if (!_defOffsetsEnable)
            return;

        SetGroupsBIG(_group1Object, _defGroup1Offset, state);
        SetGroupsBIG(_group2Object, _defGroup2Offset, state);
        SetGroupsBIG(_group3Object, _defGroup3Offset, state);
    }

    void SetGroupsBIG(GameObject groupObject, Vector3 defOffset, float state)
    {
        // Example: state 1 gives scale 1.3 and a position of defOffset * 1.3 plus 0.3 of the
        // line's own offset; state 0 restores the recorded position and scale 1.
        groupObject.transform.localPosition = 
            defOffset + (defOffset + _defGroupParent1Offset) * state * 0.3f;

        groupObject.transform.localScale =
            new Vector3(1 + state * 0.3f, 1 + state * 0.3f, 1);
    }

    void SetGlowTransparent(GameObject glowObject, float transparent)
    {
        // Only the alpha varies; the colour stays a fixed pale yellow tint.
        glowObject.GetComponent<PackedSprite>().Color =
            new Color(1f, 1f, 0.67f, transparent);
    }
}
