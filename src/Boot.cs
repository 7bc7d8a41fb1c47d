/*
 * Runs when loading completes: sets up external components, creates the singletons if needed, logs
 * in socially, records the club rank, then loads the first scene, with the tutorial taking
 * precedence over the daily bonus.
 */
using UnityEngine;

public class Boot : MonoBehaviour
{
    public void OnLoadComplete()
    {
        ExternalComponents.Init();
        ExternalComponents.InitAssetMapping();
        if (!Singleton.Created)
        {
            Singleton.Create();
        }
        SocialHelper.Login();
        Singleton.FrequentKillerClub.RankBeforeGameplay = Singleton.FrequentKillerClub.GetCurrentRank();
        Loading.Load(TutorialSequence.TutorialInProgress ? "TutorialSequence" : DailyBonusManager.HasPlayerABonus() ? "PostGameplayEvents" : "GUI");
    }
}
