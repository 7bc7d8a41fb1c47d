/*
 * Uses the aberration effect as a hit flash on its own camera. Awake configures the camera and
 * effect and leaves both disabled. Each OnHit adds 20 to the aberration strength and enables them.
 * Update then decays the strength by 20 per second while fading the vignette toward white, and
 * disables both once the strength reaches zero.
 */
using UnityEngine;

[RequireComponent(typeof(ChromaticAberrationWithVignetting))]
public class HitEffectCameraBehaviour : MonoBehaviour
{
    ChromaticAberrationWithVignetting _aberrationEffect;
    Camera _camera;
    float _restoreTime;
    readonly Color VIGNETTE_MAX_COLOR = new Color(1.0f, 0.56f, 0.56f, 1.0f);
    readonly Color VIGNETTE_MIN_COLOR = new Color(1.0f, 1.0f, 1.0f, 1.0f);

	public void Awake ()
    {
	    _aberrationEffect = GetComponent<ChromaticAberrationWithVignetting>();
        _aberrationEffect.vignetting = true;
        _aberrationEffect.vignetteColor = VIGNETTE_MAX_COLOR;
        _aberrationEffect.enabled = false;
        _aberrationEffect.blur = 0.0f;

        _camera = GetComponent<Camera>();
        // Depth 99, no clearing and an empty culling mask make the camera draw no objects of its
        // own. It only post-processes what is already in the frame.
        _camera.depth = 99;
        _camera.clearFlags = CameraClearFlags.Nothing;
        _camera.cullingMask = 0;
        _camera.enabled = false;
	}

    public void OnHit()
    {
        if (_aberrationEffect.enabled == false)
        {
            _aberrationEffect.enabled = true;
            _camera.enabled = true;
        }
        _aberrationEffect.blur = 0.0f;
        _aberrationEffect.chromaticAberration += 20.0f;
        _aberrationEffect.vignetteColor = VIGNETTE_MAX_COLOR;
        // This is the number of seconds the decay needs to reach zero. Two hits in quick
        // succession give 40, so 2 seconds.
        _restoreTime = _aberrationEffect.chromaticAberration / 20.0f;
    }

    public void Update()
    {
        if (_aberrationEffect.chromaticAberration <= 0.0f)
        {
            _aberrationEffect.chromaticAberration = 0.0f;
            _camera.enabled = false;
            _aberrationEffect.enabled = false;
        }
        else
        {
            // Blur decreases toward zero, and the blur setter clamps it there.
            _aberrationEffect.blur -= 0.3f * Time.deltaTime;
            _aberrationEffect.chromaticAberration -= 20.0f * Time.deltaTime;
            // The lerp factor is strength/20/_restoreTime. It starts at 1, giving the full red
            // tint right after a hit, and falls to 0, giving white.
            _aberrationEffect.vignetteColor = Color.Lerp(VIGNETTE_MIN_COLOR, VIGNETTE_MAX_COLOR, _aberrationEffect.chromaticAberration / 20.0f / _restoreTime);
        }
    }
}
