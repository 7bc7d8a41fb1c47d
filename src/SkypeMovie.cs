/*
 * Scene that plays full-screen movies through Handheld. Start plays a fixed movie, choosing the
 * file by whether the device reports a tablet, and then loads the TutorialSequence level. SetData
 * plays the movie named in the data and reports completion.
 */
using UnityEngine;


public class SkypeMovie : SkypeScene
{
	private const string GGN_MOVIE_FILENAME = "GGN_Open_640x480.mov";
	private bool _isComplete = false;

	private void Start()
	{
    Handheld.PlayFullScreenMovie(AJavaTools.DeviceInfo.IsTablet()
          ? "movies/GGN_Open2_1024x600.3gp"
          : "movies/GGN_Open2_800x450.3gp",   // 16:9
        Color.black,
     FullScreenMovieControlMode.CancelOnInput,
     FullScreenMovieScalingMode.AspectFit);
		Proceed();
	}

	public override void SetData(SkypeData data, bool canAbort)
	{
		_isComplete = false;
		Debug.Log("Play movie: " + data.MovieFilename);
		Handheld.PlayFullScreenMovie(data.MovieFilename, Color.black, FullScreenMovieControlMode.CancelOnInput, 
			FullScreenMovieScalingMode.AspectFit);
		// Set as soon as the play call returns, so the next IsComplete poll by Skype ends the
		// intro.
		_isComplete = true;
	}

	public override bool IsComplete()
	{
		return _isComplete;
	}

	private void Proceed()
	{
		Application.LoadLevel("TutorialSequence");
	}
}
