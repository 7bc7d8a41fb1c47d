using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// FKClub StarGroup.
/// </summary>
public class StarGroup : MonoBehaviour
{
    /// <summary>
    /// The group expects children named Star1 to Star5; index 0 holds Star1.
    /// </summary>
    public const int STARS_COUNT = 5;
    private const float FULL_GROUP_ANIMATION_DELAY = 0.4f;

    private int _starsCount;
    private enum GroupState
    {
        NoDefined = 0,
        Partial = 1,
        Full = 2,
    };

    List<StarState> _starStates = new List<StarState>();
    float _fullGroupAnimationStage;

    #region Private methods
    private void Awake()
    {
        for (int i = 1; i <= STARS_COUNT; i++)
        {
            StarState starState = Utils.FindComponent <StarState>(transform, "Star" + i);
            _starStates.Add (starState);
        }
    }

    /// <summary>
    /// Checks whether all stars of the group are showed.
    /// </summary>
    /// <returns><c>true</c> if all stars are showed.</returns>
    private bool IsGroupStarsShowed()
    {
        for (int i = 0; i < STARS_COUNT; i++)
        {
            if (!_starStates[i].IsShowed)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks whether all stars of the group are visible.
    /// </summary>
    /// <returns><c>true</c> if all stars are visible.</returns>
    private bool IsGroupStarsVisible()
    {
        for (int i = 0; i < STARS_COUNT; i++)
        {
            if (!_starStates[i].IsVisible)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the full group animation.
    /// </summary>
    private void StartFullGroupAnimation()
    {
        _fullGroupAnimationStage = 0.0f;
        // AnimationPause is static, so this holds every star animation and the popup's Update
        // until DoFullGroupAnimation releases it.
        StarState.AnimationPause = true;
    }

    /// <summary>
    /// Does the full group animation.
    /// </summary>
    private void DoFullGroupAnimation()
    {
        // The check comes before the time is added, so the pause lifts on the first call after the
        // stage reaches 0.4 s.
        if (FULL_GROUP_ANIMATION_DELAY <= _fullGroupAnimationStage)
        {
            StarState.AnimationPause = false;
        }

        _fullGroupAnimationStage += Time.deltaTime;

        float step = Mathf.Clamp01(_fullGroupAnimationStage / FULL_GROUP_ANIMATION_DELAY);
        // A quick rise, then a linear fall. The peak is at step = 1/7, giving about 0.857 and a
        // scale of about 1.17. Both reach 0 at 0.4 s. Glow alpha follows the same value.
        step = Mathf.Min(step * 6, 1 - step);
        transform.localScale = new Vector3(1 + step * 0.2f, 1 + step * 0.2f, 1);

        GameObject frameGlow = transform.FindChild("FrameGlow").gameObject;
        frameGlow.GetComponent<PackedSprite>().Color = new Color(1, 1, 0.67f, step);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Gets the number of the stars.
    /// </summary>
    /// <value>The count of the stars.</value>
    public int StarsCount
    {
        get { return _starsCount; }
    }

    /// <summary>
    /// Get the star.
    /// </summary>
    /// <returns>The star.</returns>
    /// <param name="starnum">Starnum.</param>
    public StarState GetStar(int starnum)
    {
		// Only indexes past the end return null; a negative index goes to the list indexer, which
		// throws.
		if (starnum >= _starStates.Count)
		{
			return null;
		}
        return _starStates[starnum];
    }

    /// <summary>
    /// Sets the stars count.
    /// </summary>
    /// <param name="count">Count.</param>
    public void SetStarsCount(int count)
    {
        _starsCount = count;

        for (int i = 0; i < _starStates.Count; ++i)
        {
            StarState starState = _starStates[i];
            // The first count stars are turned on: a count above 5 turns all on, and a count of 0
            // or less turns all off. StarsCount keeps the raw value.
            starState.SetState(i < count);
        }
    }
    #endregion
}
