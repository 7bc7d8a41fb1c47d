/*
 * Builds and drives a vertical stack of StarLine rows. SetMaxStarsCount instantiates enough
 * StarLine prefabs for the requested star total, positions them and trims each to its group count.
 * The other methods walk the same _lines list in line, group, star order: they assign spawn
 * delays, distribute visible star counts, check progress flags on each StarState, or forward glow
 * and enlarge effects to every line.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarLineController : MonoBehaviour
{
    /// <summary>
    /// Milliseconds between consecutive star spawns; StarState counts its spawn time down in
    /// milliseconds.
    /// </summary>
    public const int STARS_SPAWN_TIME = 330;
    private const float DELAY_BETWEEN_STAR_SHOW = 0.5f;

    public float HorizontalOffset = 30;
    public float VerticalOffset   = 15;

    private List<StarLine> _lines = new List<StarLine>();

	public bool IsAllStarsShowed()
	{
		for( int i = 0; i < _lines.Count; ++i )
		{
			// Each line is probed as 3 groups of 5 stars. Null results from StarLine.GetStar are
			// skipped, so an empty list or trimmed groups count as done.
			for( int j = 0; j < 3; ++j )
			{
				for( int k = 0; k < 5; ++k )
				{
					var star = _lines[i].GetStar(j, k);
					if( null != star && star.IsShowed == false )
					{
						return false;
					}
				}
			}
		} 

		return true;
	}

    public bool IsAllStarsShotedOut()
    {
        for( int i = 0; i < _lines.Count; ++i )
        {
            for( int j = 0; j < 3; ++j )
            {
                for( int k = 0; k < 5; ++k )
                {
                    var star = _lines[i].GetStar(j, k);
                    if( null != star && star.IsShotedOut == false )
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

	public void PrepareToDinamicDraw( int wasCount )
	{
		int deltaCount = wasCount;
		int OrderIndex = 1;

		for( int i = 0; i < _lines.Count; ++i )
		{
			for( int j = 0; j < 3; ++j )
			{
				for( int k = 0; k < 5; ++k )
				{
					var star = _lines[i].GetStar(j, k);
					if( null != star )
					{
						// Stars numbered below wasCount appear at once; the rest are delayed by
						// (index - wasCount) * 330 ms. Example with wasCount 3: stars 1 and 2
						// appear instantly, star 3 gets delay 0 and so also appears instantly, and
						// star 4 waits 330 ms.
						if( OrderIndex < deltaCount )
						{
							star.SetSpawnTime(0); // instant create
						}
						else
						{
							star.SetSpawnTime((OrderIndex - deltaCount) * STARS_SPAWN_TIME);
						}

						// This 1-based order also sets each star's shot-out delay in StarState.
						star.OrderIndex = OrderIndex;
						++OrderIndex;
					}
				}
			}
		} 
	}

	public void SetStarsCount( int count )
	{
		foreach( StarLine starLine in _lines )
		{
			if( count < StarLine.STARS_COUNT )
			{
				starLine.SetStarsCount( count );
			}
			else
			{
				starLine.SetStarsCount( StarLine.STARS_COUNT );
			}
			
            count -= StarLine.STARS_COUNT;
		}
	}

	public void SetMaxStarsCount( int count )
	{
		const int MAX_STAR_IN_LINE = StarLine.STARS_COUNT;
		const int MAX_GROUP_IN_LINE = StarLine.GROUPS_COUNT;

		_lines.Clear();

		// Both are ceiling divisions: count 20 gives 2 lines and, with N stars per group, ceil(20
		// / N) groups. For count 0, (0 - 1) / 15 truncates to 0, so one line with zero groups is
		// still built.
		int linesCount   = 1 + (count - 1) / MAX_STAR_IN_LINE;
		int groupsCount  = (count + StarGroup.STARS_COUNT - 1) / StarGroup.STARS_COUNT;

		for( int i = 0; i < linesCount; ++i )
		{
			GameObject line = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/FrequentKillerClub/StarLine.prefab" );
			line.transform.parent = transform;

			var starLine = line.GetComponent<StarLine>();
			starLine.SetStarsCount( 0 );
			_lines.Add(starLine);

			// Each line takes at most three of the remaining groups, and a line with fewer than
			// three is shifted right by HorizontalOffset per missing group.
			int groups = groupsCount;
			if(groups > MAX_GROUP_IN_LINE)
				groups = MAX_GROUP_IN_LINE;
			groupsCount -= groups;


			// Lines are centred vertically: with 3 lines, i = 0, 1, 2 sit at +VerticalOffset, 0
			// and -VerticalOffset.
			float ypos = VerticalOffset*(0.5f*(linesCount-1)-i);
			float xpos = (MAX_GROUP_IN_LINE - groups)*HorizontalOffset;
	
			line.transform.localPosition = new Vector3(xpos, ypos, 0);
			
			starLine.SetMaxGroupsCount(groups);
			// Groups beyond the kept count are deactivated here, since SetMaxGroupsCount only
			// trims StarLine's list.
			for( int j = 0; j < MAX_GROUP_IN_LINE; ++j )
			{
				Utils.FindComponent<StarGroup>( line.transform, "StarsGroup" + (j+1) ).gameObject.SetActiveRecursively(j < groups);
			}
		}
	}
 
    public void SetGlowTransparent(float transparent)
    {
        for (int i = 0; i < _lines.Count; ++i)
        {
            _lines[i].SetGlowTransparent(transparent);
        }
    }

    public void SetGroupsBIG(float state)
    {
        for (int i = 0; i < _lines.Count; ++i)
        {
            _lines[i].SetGroupsBIG(state);
        }
    }

}
