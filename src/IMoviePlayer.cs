/// <summary>
/// Contract for playing a movie file: start, per-frame update, render, finish and a completion
/// check.
/// </summary>
public interface IMoviePlayer
{
    void StartMovie(string filename, bool canSkip);
    void UpdateMovie();
    void RenderMovie();
    void FinishMovie();
    bool IsComplete();
}
