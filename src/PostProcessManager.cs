/*
 * Keeps at most one post-effect process running on the main camera. StartFX stops the current one,
 * then wraps the camera's ChromaticAberrationWithVignetting component in a new process and starts
 * it; StopFX stops and drops it.
 */
using UnityEngine;

public class PostProcessManager
{
    private PostEffectsProcess _current;

    public PostProcessManager()
    {
    }

    public void StartFX(PostEffectsProcess.PostEffect effect)
    {
        StopFX();

        Camera camera = Camera.main;
        if (camera == null)
            return;

        ChromaticAberrationWithVignetting target = camera.GetComponent<ChromaticAberrationWithVignetting>();
        if (target == null)
        {
            // An existing component is used whatever the quality setting; the setting only keeps a
            // new one from being added.
            if (!Singleton.Quality.ChromaticAberrations)
                return;
            target = camera.gameObject.AddComponent<ChromaticAberrationWithVignetting>();
            target.enabled = false;
        }

        _current = new PostEffectsProcess(effect, target);
        _current.Start();
    }

    public void StopFX()
    {
        if (_current == null)
            return;

        _current.Stop();
        _current = null;
    }
}
