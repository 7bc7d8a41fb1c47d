/*
 * At Start, fills two labels with the stars held on the current rank and the stars still needed
 * for the next rank, read once from Singleton.FrequentKillerClub.
 */
using UnityEngine;

/// <summary>
/// FKClub Offer Left Panel.
/// </summary>
public class FrequentKillerClubInfoPanel : MonoBehaviour
{
	#region Private Properties
    SpriteText _totalCount;
    SpriteText _remainingStars;
    #endregion


    #region Private methods
    private void Start()
    {
        int starsOnThisRank = Singleton.FrequentKillerClub.GetStarsOnThisRank();
        int needStars       = Singleton.FrequentKillerClub.GetNeedStarsForNextRank();

        _totalCount = Utils.FindComponent <SpriteText>(transform, "YouHaveNumber");
        _totalCount.Text = starsOnThisRank.ToString();

        _remainingStars = Utils.FindComponent <SpriteText>(transform, "YouHeedNumber");
        _remainingStars.Text = needStars.ToString();
    }

    private void Update()
    {
    }
    #endregion
}
