/*
 * Shows a health bar over the enemy under the player's aim. On every frame that
 * World.Instance.EnemyCollider is set, the bar takes the HitTarget, restarts its show timer and
 * calls OnTagged on it. The ShowTimeLeft setter activates the bar and panel when the timer rises
 * above zero and deactivates them when it falls to zero. While shown, the bar follows the target's
 * projected health pivot, its width follows normalized health, and its scale depends on distance
 * to the camera. In a scene named "HUD" it only shows a static 75% bar.
 */
using UnityEngine;

public class HUD_EnemyHealthBar : MonoBehaviour
{
	public float HealthBarShowDuration = 1f;
	public Vector3 HealthBarVertShift = 0.25f * Vector3.up;

	private IHitTargetHuman _hitTarget;
	
	private int _layerMask;
	private int _enemyLayer;
	
	private float _showTimeLeft;
	
	private Transform _transform; 
	private Vector3 _pos;
	
	private PackedSprite _healthBar;
	private PackedSprite _healthPanel;
	private float _healthBarFullWidth;
	private bool _devMode;

	private float ShowTimeLeft
	{
		get { return _showTimeLeft; }
		set
		{
			// Activation changes only when the value crosses zero, so the countdown doesn't toggle
			// objects every frame.
			if (_showTimeLeft > 0f)
			{
				if (value <= 0f)
				{
					_healthBar.gameObject.active = false;
					_healthPanel.gameObject.active = false;
				}
			}
			else
			{
				if (value > 0f)
				{
					_healthBar.gameObject.active = true;
					_healthPanel.gameObject.active = true;
				}
			}
			_showTimeLeft = value;
		}
	}

	private void Awake()
	{
		_devMode = Application.loadedLevelName.Equals("HUD");
		
		_enemyLayer = LayerMask.NameToLayer("Enemy");
		
		_layerMask = 0;
		// Masking with 31 keeps each shift amount in the 0–31 range an int mask allows.
		_layerMask |= 1 << ( LayerMask.NameToLayer("Location") & 31 );
		_layerMask |= 1 << ( _enemyLayer & 31 );
		
		_transform = gameObject.transform;
		_pos = _transform.position;
		
		_healthBar = Utils.FindComponent<PackedSprite>( transform, "Bar" );
		// The full width is captured once; later sizes are fractions of it.
		_healthBarFullWidth = _healthBar.width;
		
		_healthPanel = Utils.FindComponent<PackedSprite>( transform, "Panel" );

		if (!_devMode)
		{
			// Seeding the old value with 1 makes setting 0 count as a crossing, so the bar and
			// panel start deactivated.
			_showTimeLeft = 1;
			ShowTimeLeft = 0;
		}

		gameObject.SetActiveRecursively(false);
	}

	private void Update()
	{
		if (_devMode)
		{
			// Preview only: a fixed 75% bar so the layout can be checked without a live target.
			_healthBar.SetSize(_healthBarFullWidth * 0.75f, _healthBar.height);
			return;
		}
		
		if (null != World.Instance.EnemyCollider)
		{
			_hitTarget = World.Instance.HitTarget;
			// Re-armed every frame the enemy stays under aim, so the bar lingers
			// HealthBarShowDuration (1 s by default) after the aim leaves.
			ShowTimeLeft = HealthBarShowDuration;
			_hitTarget.OnTagged();
		}

		ShowTimeLeft -= Time.deltaTime;
		if (ShowTimeLeft <= 0) return;
		
		bool visibleAndNotOwn = ShowTimeLeft > 0f;
		
		// A target without a health pivot, or whose pivot can't be projected to the HUD, hides the
		// bar at once.
		if (!_hitTarget.HealthPivotPresent())
		{
			ShowTimeLeft = 0;	
			return;
		}
		
		if (!HUD_Utils.WorldToHUD(_hitTarget.HealthBarPosition() + HealthBarVertShift, ref _pos))
		{
			ShowTimeLeft = 0;
			return;
		}
		
		if (visibleAndNotOwn)
		{
			_transform.position = _pos;
			// Width is full width times health fraction; a full width of 100 and health of 0.4
			// gives 40.
			_healthBar.SetSize(_healthBarFullWidth * _hitTarget.HealthNormalized(), _healthBar.height);
			float distToCamera = Vector3.Distance(Camera.main.transform.position, _hitTarget.HealthBarPosition());
			_transform.localScale = HUD_Utils.ScaleCoeff(distToCamera) * Vector3.one;
		}
	}
}
