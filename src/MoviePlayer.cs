/*
 * Plays a movie through a GameObject that destroys itself. PlayMovie creates the object and stores
 * the file, skip flag and callback. Update waits a fixed number of frames, then starts the
 * IMoviePlayer, updates it and polls it until it reports completion. Finish then ends playback,
 * destroys the object and calls the callback.
 */
using System;
using UnityEngine;

public class MoviePlayer : MonoBehaviour
{
    public static void PlayMovie(string filename, bool canSkip, Action onPlayedDelegate)
    {
        MoviePlayer moviePlayer = new GameObject("MoviePlayer").AddComponent< MoviePlayer >();
        // AddComponent has already run Awake, but Start and the first Update come later, so these
        // fields are set before they are used.
        moviePlayer._filename = filename;
        moviePlayer._canSkip = canSkip;
        moviePlayer._onPlayedDelegate = onPlayedDelegate;
    }

    private const int MOVIE_DELAY_TICKS_COUNT = 12; // 12 ticks * 16 ms = 200 ms
    private string _filename;
    private bool _canSkip;
    private Action _onPlayedDelegate;

    private IMoviePlayer _moviePlayer;

    private int _ticksCount;

    private void Awake()
    {
        _moviePlayer = new MoviePlayerAndroid();
    }

    private void Start()
    {
        _ticksCount = 0;
    }

    private void Update()
    {
        // This delay is necessary for preventing image glitch:
        // video is shown in another frame, then animated loading screen's fade in frame.
        _ticksCount++;
        // Counted in frames: frames 1 to 11 do nothing, frame 12 starts the movie, and polling
        // begins on frame 13.
        if (_ticksCount < MOVIE_DELAY_TICKS_COUNT)
        {
            return;
        }

        if (_ticksCount == MOVIE_DELAY_TICKS_COUNT)
        {
            _moviePlayer.StartMovie(_filename, _canSkip);
            return;
        }

        _moviePlayer.UpdateMovie();
        if (_moviePlayer.IsComplete())
        {
            Finish();
        }
    }

    private void Finish()
    {
        _moviePlayer.FinishMovie();
        // Destroy takes effect at the end of the frame, so the callback below still runs.
        Destroy(gameObject);
        if (_onPlayedDelegate != null)
        {
            _onPlayedDelegate();
        }
    }
}
