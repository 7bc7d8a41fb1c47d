/// <summary>
/// Temporarily drives a ChromaticAberrationWithVignetting component for one named post effect.
/// Start saves the target's enabled flag, blur, chromatic aberration and vignetting. For HitBlur it
/// then sets blur to 1, aberration to 4 and vignetting on, and enables the component. Stop writes
/// the saved values back, so each Stop must follow its own Start. A second Start before Stop would
/// save the effect's own values as the originals.
/// </summary>
public class PostEffectsProcess
{
    public enum PostEffect
    {
        HitBlur
    }

    private const float HIT_BLUR = 1.0f;
    private const float HIT_BLUR_ABERRATION = 4.0f;

    private readonly PostEffect _effect;
    private readonly ChromaticAberrationWithVignetting _target;

    private bool _wasEnabled;
    private float _oldBlur;
    private float _oldAberration;
    private bool _oldVignetting;

    public PostEffectsProcess(PostEffect effect, ChromaticAberrationWithVignetting target)
    {
        _effect = effect;
        _target = target;
    }

    public void Start()
    {
        _wasEnabled = _target.enabled;
        _oldBlur = _target.blur;
        _oldAberration = _target.chromaticAberration;
        _oldVignetting = _target.vignetting;

        switch (_effect)
        {
            case PostEffect.HitBlur:
                _target.blur = HIT_BLUR;
                _target.chromaticAberration = HIT_BLUR_ABERRATION;
                _target.vignetting = true;
                break;
        }
        _target.enabled = true;
    }

    public void Stop()
    {
        if (_target == null)
            return;

        _target.blur = _oldBlur;
        _target.chromaticAberration = _oldAberration;
        _target.vignetting = _oldVignetting;
        _target.enabled = _wasEnabled;
    }
}
