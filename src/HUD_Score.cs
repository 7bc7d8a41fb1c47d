/*
 * Shows the score in a panel and, when GUI effects are on, animates each change. SetScore stores
 * the new value, and DoUpdate, run every frame, starts the animation on its next call: the old
 * number slides out and shrinks in height while a second label slides in and grows, and the
 * background pulses. When the animation ends, the main label takes the second label's text and
 * goes back to its resting position and scale. A score set during an animation waits in
 * _nextScoreValue, which keeps only the latest value.
 */
using UnityEngine;

public class HUD_Score
{
    const float ANIMATION_DELAY = .33f;
    SpriteText _text;
    SpriteText _textDub;
    PackedSprite _background;

    GameObject _obj;
    bool _enable = false;
    int? _nextScoreValue = null;
    Vector3 _defTextPosition;
    Vector3 _defTextHideOffset;
    float _animationStage = 0;
    bool _animationActive = false;

    int _lastScoreValue = 0;

    public HUD_Score(Transform transform)
    {
        if(null == transform)
            return;

        var t = Utils.FindTransform(transform, "ScorePanel");
        _obj = t.gameObject;
        _background = _obj.GetComponent<PackedSprite>();
        _text = Utils.FindComponent<SpriteText>(t, "ScoreNumber");
        _text.Text = string.Empty;
        
        _textDub = Utils.FindComponent<SpriteText>(transform, "ScoreNumberDub");
        _textDub.gameObject.active = false;

        _defTextPosition = _text.transform.localPosition;
        // Offset from the main label to the dub label's resting spot. During the animation the dub
        // moves from there to the main label's position, and the main label moves the same
        // distance the other way.
        _defTextHideOffset = _defTextPosition - _textDub.transform.localPosition;
        _animationActive = false;
        _animationStage = 0;
        _nextScoreValue = null;

        _lastScoreValue = 0;
    }

    public void Show(bool isVisible)
    {
        if(null != _obj)
        {
            _obj.SetActiveRecursively(isVisible);
            _enable = isVisible;
            _textDub.gameObject.active = false;
        }
    }

    public void SetScore(int score)
    {
        if(null == _text)
            return;

        // Setting the same score again is ignored, so it does not queue a fresh animation.
        if(_lastScoreValue == score)
            return;

        _lastScoreValue = score;

        if(false == Singleton.Quality.GUIEffects)
        {
            _text.Text = Utils.SplitWithCommas(score);
            return;
        }

        // The number is only animated when the label is shown; otherwise the text changes at once.
        if(_enable && _text.gameObject.active)
            _nextScoreValue = score;
        else
            _text.Text = Utils.SplitWithCommas(score);
    }

    public void DoUpdate()
    {
        if(false == _enable)
            return;

        if(_animationActive)
        {
            _animationStage += Time.deltaTime;
            if(_animationStage > ANIMATION_DELAY)
            {
                _animationStage = ANIMATION_DELAY;
                _animationActive = false;
            }

            // Horizontal scale goes up from 1 to 1.3 at half time and back to 1. For example,
            // coeff 0.25 gives 1.15 and coeff 0.5 gives 1.3.
            float coeff = _animationStage / ANIMATION_DELAY;
            float scale = coeff*2f;
            if(scale > 1f)
                scale = 2f - scale;

            scale = 1f + 0.3f*scale;

            // scale background
            float backScale = 1f - coeff;
            backScale*=backScale;
            backScale*=0.25f;
            _background.transform.localScale = new Vector3(1f + backScale, 1f + backScale, 1f);

            // translate num dub
            _textDub.transform.localPosition = _defTextPosition - _defTextHideOffset*(1f - coeff);
            _textDub.transform.localScale = new Vector3(scale, coeff, 1.0f);

            // translate num
            _text.transform.localPosition = _defTextPosition + _defTextHideOffset*coeff;
            _text.transform.localScale = new Vector3(scale, 1.0f - coeff, 1.0f);


            // The animation just finished, so the main label takes over the new text and its
            // resting transform.
            if(_animationActive == false)
            {
                _text.Text = _textDub.text;
                _text.transform.localPosition = _defTextPosition;
                _text.transform.localScale = Vector3.one;
                _textDub.gameObject.active = false;
            }
        }
        else if(_nextScoreValue != null)
        {
            _textDub.Text = Utils.SplitWithCommas(_nextScoreValue.Value);
            _textDub.gameObject.active = true;
            _nextScoreValue = null;
            _animationActive = true;
            _animationStage = 0.0f;
        }
    }
}
