/*
 * Implements IMoviePlayer with empty steps and IsComplete always true, so MoviePlayer finishes on
 * its first poll after starting.
 */
using UnityEngine;

public class MoviePlayerAndroid : IMoviePlayer
{
    public void StartMovie(string filename, bool canSkip)
    {
    }

    public void UpdateMovie()
    {
    }

    public void RenderMovie()
    {
    }

    public void FinishMovie()
    {
    }

    public bool IsComplete()
    {
        return true;
    }
}
