/*
 * Keeps track of which tutorial part the player has finished in persistent storage and starts the
 * next one. Its Start method loads the next part whenever the TutorialSequence scene is loaded.
 * ProcessToNextPart stores the finished part and either reloads that scene or ends the tutorial.
 * TutorialEnd reports completion to the analytics and ad services and opens the missions screen.
 */
using UnityEngine;
using System.Diagnostics;

public class TutorialSequence : MonoBehaviour
{
	static bool _GGN_AlreadyShowed = false;
	
	
	const string TUTORIAL_SAVE_FILENAME = "Options.TutorialPartsCompleted";
	
	public static bool TutorialInProgress {
		get {
			// The stored part reaches 3 only after the store part, so this stays true until the
			// whole tutorial is done.
			return StoredTutorialPart < 3;
		}
	}
	
	public static int StoredTutorialPart {
		get {
			return StorageHelper.ReadInt(TUTORIAL_SAVE_FILENAME, 0);
		}
	}
	
	/// <summary>
	/// Saves the part just played; for part 3 it ends the tutorial at once, otherwise it reloads
	/// this scene, whose Start picks the next part.
	/// </summary>
	public static void ProcessToNextPart() {
		StorageManagerCached.Write(TUTORIAL_SAVE_FILENAME, Singleton.Tutorial.PartToPlay);
		if (Singleton.Tutorial.PartToPlay == 3) {
			TutorialEnd();
		} else {
			Application.LoadLevel("TutorialSequence");
		}
	}

	void Start() {
		// Uses the larger of the stored part and the in-memory part; for example a stored 1 with
		// PartToPlay 0 gives 1, which starts part 2.
		int fromRunToPlay = StoredTutorialPart;
		if (fromRunToPlay < Singleton.Tutorial.PartToPlay) {
			fromRunToPlay = Singleton.Tutorial.PartToPlay;
		}

		switch(fromRunToPlay) {
		case 0:
			Singleton.Player.ResetProgress();
			StartPart(1);
			break;
		case 1:
			StartPart(2);
			break;
		case 2:
			StartPart3();
			break;
		case 3:
			TutorialEnd();
            break;
        };
    }
	
	static void TutorialEnd() {
		SocialHelper.TutorialCompleted();
		PlayHavenHelper.TutorialStoreEnded();
		
		TutorialAnalytics.TutorialFinished();
		TutorialAnalytics.HookButtonsAfterTutorialFinished();

		AStats.MobileAppTracking.TrackAction("tutorial_complete");
		AAds.Tapjoy.ActionComplete(AJavaTools.Properties.GetProperty("TAPJOY_PPA_TUTORIAL_COMPLETE", null));
	
		// Resetting PartToPlay to 0 makes TutorialController.InProgress false.
		Singleton.Tutorial.PartToPlay = 0;
		ScreensManager.Instance.InitScreen<MissionsScreen>();
    }
	
	/// <summary>
	/// With the Conditional attribute, calls to this method are dropped from builds that do not
	/// define CHEATS_ENABLED.
	/// </summary>
	[Conditional("CHEATS_ENABLED")]
	public static void ResetCompletitionState() {
		StorageManagerCached.Write(TUTORIAL_SAVE_FILENAME, 0);
	}
	
	static void ProcessToGame() {
    }
	
	void StartPart(int part) {
		// The first request for part 2 in a run loads another scene instead and sets a static
		// flag, so the next request actually starts part 2.
		if (part == 2 
        && !_GGN_AlreadyShowed)
        {
            _GGN_AlreadyShowed = true;
            Loading.Load("SkypeMovieScene");
            return;
        }
        
		Singleton.Tutorial.PartToPlay = part;
		
		int missionNumber = Singleton.Tutorial.PartToPlay;
		Mission mission = Singleton.MissionManager.GetTutorialMission(missionNumber);
		mission.SetActive();
		Singleton.ObjectiveManager.CreateObjectiveByName(mission.Objective);
		
		Singleton.MissionManager.LoadActiveMission();
	}
	
	/// <summary>
	/// Part 3 runs in the GUI scene: InitTutorialStore is set as the GUI init action before
	/// loading.
	/// </summary>
	void StartPart3() 
	{
		Singleton.Tutorial.PartToPlay = 3;

		Singleton.GUIInitializationAction = GUIUtils.InitTutorialStore;
		Loading.Load("GUI");
	}
}
