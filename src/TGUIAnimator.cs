/*
 * Drives a list of animated GUI elements from one shared clock. A sequence is built by calling
 * PrepareToAnimationAdding to clear keys and reset the clock, then adding keys, then
 * FinishAnimationAdding to sort them. Play restarts the clock, and UpdateAnimation advances it by
 * the frame delta and evaluates every element at the current time.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGUIAnimator
{
    private readonly List<AnimatedObject> _objects = new List<AnimatedObject>();
    private bool _isPlaying;

    public float PlayingTime { get; private set; }

    /// <summary>
    /// Measured in whole seconds. Zero or less means the clock never stops on its own.
    /// </summary>
    public int AnimationLength { get; set; }

    public AnimatedObject AddColorRect(GameObject parent, float left, float top, float width, float height, Vector4 color)
    {
        // The last argument is the element's position in the list when it is added.
        return Add(new AnimatedObject(parent, "ColorRect", null, null, new Vector4(left, top, width, height), color, _objects.Count));
    }

    public AnimatedObject AddImage(GameObject parent, string image, float left, float top, float width, float height, Vector4 color)
    {
        return Add(new AnimatedObject(parent, image, null, image, new Vector4(left, top, width, height), color, _objects.Count));
    }

    public AnimatedObject AddScalableImage(GameObject parent, string image, float left, float top, float width, float height, float border, Vector4 color)
    {
        return Add(new AnimatedObject(parent, image, null, image, new Vector4(left, top, width, height), color, _objects.Count));
    }

    public AnimatedObject AddLabel(GameObject parent, string text, float left, float top, float size, Vector4 color)
    {
        return Add(new AnimatedObject(parent, "Label", text, null, new Vector4(left, top, size, size), color, _objects.Count));
    }

    public void PrepareToAnimationAdding()
    {
        _isPlaying = false;
        PlayingTime = 0.0f;
        foreach (AnimatedObject animatedObject in _objects)
        {
            animatedObject.ClearKeys();
        }
    }

    public void FinishAnimationAdding()
    {
        foreach (AnimatedObject animatedObject in _objects)
        {
            animatedObject.SortKeys();
        }
    }

    public void Play()
    {
        PlayingTime = 0.0f;
        _isPlaying = true;
        // Evaluating at once shows the time-zero state before the first update.
        Evaluate();
    }

    public void UpdateAnimation(float deltaTime)
    {
        if (!_isPlaying)
        {
            return;
        }

        PlayingTime += deltaTime;
        // For example, with a length of 3, a time of 2.9 and a delta of 0.2, the clock clamps to
        // 3, stops, and evaluates a final frame at 3.
        if (AnimationLength > 0 && PlayingTime >= AnimationLength)
        {
            PlayingTime = AnimationLength;
            _isPlaying = false;
        }
        Evaluate();
    }

    public void FadeOutAllElements(float duration)
    {
        foreach (AnimatedObject animatedObject in _objects)
        {
            animatedObject.FadeOut(PlayingTime, duration);
        }
        // The length is stretched so the fade fits, rounded up because it is an integer, and
        // playback resumes. For example, a time of 2.5 with a duration of 1 turns a length of 3
        // into 4.
        if (AnimationLength > 0 && PlayingTime + duration > AnimationLength)
        {
            AnimationLength = Mathf.CeilToInt(PlayingTime + duration);
            _isPlaying = true;
        }
    }

    private AnimatedObject Add(AnimatedObject animatedObject)
    {
        _objects.Add(animatedObject);
        return animatedObject;
    }

    private void Evaluate()
    {
        foreach (AnimatedObject animatedObject in _objects)
        {
            animatedObject.Evaluate(PlayingTime);
        }
    }
}
