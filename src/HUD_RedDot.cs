/*
 * Sizes the aim dot by the distance of the current world hit. The distance is clamped to
 * [_minDist, _maxDist], the sprite's own size is scaled by 1 minus distance over _maxDist, and the
 * result is held inside the min and max sizes. Min and max sizes left at zero in the inspector
 * default in Start to a third of the sprite's size and to its full size.
 */
using UnityEngine;

public class HUD_RedDot : MonoBehaviour {
	
	private PackedSprite _sprite;
    private float _spriteWidth;
    private float _spriteHeight;

    public float _minDist;
    public float _minSpriteWidth;
    public float _minSpriteHeight;
    public float _maxSpriteWidth;
    public float _maxSpriteHeight;
    public float _maxDist = 20.0f;
	
	public void Start () {
		_sprite = gameObject.GetComponent<PackedSprite>();
        _spriteWidth = _sprite.width;
        _spriteHeight = _sprite.height;

        if (Mathf.Approximately(_minSpriteWidth, 0)) _minSpriteWidth = _spriteWidth/3;
        if (Mathf.Approximately(_minSpriteHeight, 0)) _minSpriteHeight = _spriteHeight/3;
        if (Mathf.Approximately(_maxSpriteWidth, 0)) _maxSpriteWidth = _spriteWidth;
        if (Mathf.Approximately(_maxSpriteHeight, 0)) _maxSpriteHeight = _spriteHeight;
	}
            
    public void Update()
    {

        float width = 0;
        float height = 0;
        float dist = World.Instance.HitInfo.distance;
        if (dist <= _minDist)
        {
            dist = _minDist;
        }
        else if (dist >= _maxDist)
        {
            dist = _maxDist;
        }

        // For example, with a 30-wide sprite, _maxDist 20 and a hit at 10, p is 0.5 and the width
        // is 15. At 20 or beyond the width falls to 0 and is raised to the minimum, which is 10 by
        // default.
        float p = dist/_maxDist;
        width = _spriteWidth*(1.0f - p);
        height = _spriteHeight*(1.0f - p);

        if (width < _minSpriteWidth)
        {
            width = _minSpriteWidth;
        }

        if (height < _minSpriteHeight)
        {
            height = _minSpriteHeight;
        }

        if (width > _maxSpriteWidth)
        {
            width = _maxSpriteWidth;
        }

        if (height > _maxSpriteHeight)
        {
            height = _maxSpriteHeight;
        }
            
        _sprite.SetSize(width,height);
    }
	
}
