/*
 * Spreads four crosshair arms symmetrically around a fixed centre and tints them by aiming state.
 * Each frame the active weapon's shooting-rect width, converted from pixels to GUI units, sets the
 * spread. The arms turn red when the hit target lies beyond the weapon's range, and white
 * otherwise. Awake collapses the arms to the centre and hides the whole hierarchy until Visible is
 * set.
 */
using UnityEngine;

public class HUD_Crosshair : MonoBehaviour
{

	private Transform _left;
	private Transform _right;
	private Transform _top;
	private Transform _bottom;
	private Vector2 _center = Vector2.zero;
	private Vector3 _leftPos = Vector3.zero;
	private Vector3 _rightPos = Vector3.zero;
	private Vector3 _topPos = Vector3.zero;
	private Vector3 _bottomPos = Vector3.zero;
	/// <summary>
	/// Mirrors the hierarchy's active state, so the Visible setter only calls SetActiveRecursively
	/// when the value actually changes.
	/// </summary>
	private bool _visible;

	/// <summary>
	/// Cached so SetColor, with its four GetComponent calls, runs only on a real colour change
	/// rather than every frame.
	/// </summary>
	private Color _currentColor = Color.white;

	public void Awake()
	{
		_left 	= Utils.FindTransform(transform, "Left");
		_right 	= Utils.FindTransform(transform, "Right");
		_top 	= Utils.FindTransform(transform, "Top");
		_bottom = Utils.FindTransform(transform, "Bottom");
		
		this._center.x = 0;
		this._center.y = 0;
		this.SetDelta(0);
		
		// Forcing true first makes the following assignment of false count as a change, so the
		// hierarchy really is deactivated; left at its default false, the setter would do nothing
		// and the crosshair would stay shown.
		_visible = true;
		Visible = false;
	}
	
	private void SetPos( Vector3 pos, Transform transform )
	{
	}

	private void SetBottomPos( float delta )
	{
		// Each arm keeps its own cached vector and moves along one axis only; with centre (0,0)
		// and delta 10, top sits at y=10, bottom at y=-10, left at x=-10 and right at x=10.
		_bottomPos.y = _center.y - delta;
		_bottom.localPosition = _bottomPos;
	}

	private void SetTopPos( float delta )
	{
		_topPos.y = _center.y + delta;
		_top.localPosition = _topPos;
	}
	
	private void SetRightPos( float delta )
	{
		_rightPos.x = _center.x + delta;
		_right.localPosition = _rightPos;
	}
	
	private void SetLeftPos( float delta )
	{
		_leftPos.x = _center.x - delta;
		_left.localPosition = _leftPos;
	}

	private void SetDelta( float delta )
	{
		// The pixel spread is converted once, and the same GUI-unit value drives all four arms.
		delta = GUIUtils.Pixels2GUIUnits( delta );
		
		this.SetTopPos( delta );
		this.SetBottomPos( delta );
		this.SetLeftPos( delta );
		this.SetRightPos( delta );
	}

	public bool Visible
	{
		get { return _visible; }
		set
		{
			if (value)
			{
				if (!_visible)
				{
					_visible = true;
					gameObject.SetActiveRecursively(true);
				}
			}
			else
			{
				if (_visible)
				{
					_visible = false;
					gameObject.SetActiveRecursively(false);
				}
			}
		}
	}

	public void Update()
	{
		if (!World.Ready)
			return;

		Weapon weapon = World.PlayerController.ActiveWeapon;
		// With no weapon the arms keep whatever spread they last had.
		if (weapon != null)
			this.SetDelta( weapon.ShootingRect.width );

		if (World.Instance.HitTarget != null)
		{
			// Red needs a hit target, a weapon and a hit distance greater than the weapon's range;
			// a target with no weapon falls through to white.
			if (weapon != null && World.Instance.HitInfo.distance > weapon.Range)
			{
				if (_currentColor != Color.red)
					SetColor( Color.red );
			}
			else if (_currentColor != Color.white)
				SetColor( Color.white );
		}
		else
		{
            if (_currentColor != Color.white)
            {
                SetColor(Color.white);
            }
		}
	}

	void SetColor( Color color )
	{
	    _currentColor = color;
	    (_left.GetComponent<PackedSprite>()).Color = color;
		(_right.GetComponent<PackedSprite>()).Color = color;
		(_top.GetComponent<PackedSprite>()).Color = color ;
		(_bottom.GetComponent<PackedSprite>()).Color = color;
	}
}
