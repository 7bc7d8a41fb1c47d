/*
 * Fades a full-screen overlay in as the player's normalized health falls, by setting the alpha of
 * every child mesh material and hiding the children when alpha is zero. Awake destroys the object
 * under the SCIENCE violence setting, picks a tint for the other settings, caches the materials
 * and child objects, and starts fully transparent. Update then maps health to alpha each frame and
 * calls SetAlpha only when the value changes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements render of "blood" screen effect
/// </summary>
public class HUD_BloodEffect : MonoBehaviour
{
    /// <summary>
    /// Maximum health level that corresponds to minimal effect visibility.
    /// </summary>
	public float MaxHealth = 0.3f;

    /// <summary>
    /// Minimum health level that corresponds to maximal effect visibility.
    /// </summary>
	public float MinHealth = 0.1f;
	
	private float _alpha = 1.0f;

    private Color _color = Color.white;

    private bool _visible = true;

    private bool Visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            foreach (GameObject g in _children)
            {
                g.active = _visible;
            }
        }
    }

    private List<Material> _materials;
    private List<GameObject> _children;
	
	private void Awake()
	{
        if (GameOptions.ViolenceType.SCIENCE == Singleton.GameOptions.Violence.Get())
        {
            Destroy(gameObject);
            return;
        }

	    // Reading .material gives each renderer its own material instance, so tinting here does
	    // not touch shared materials.
	    _materials = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>()).ConvertAll(r => r.material);

        // Any setting without a case keeps the white default tint.
        switch (Singleton.GameOptions.Violence.Get())
        {
            case GameOptions.ViolenceType.TEEN:
                _color = GameOptions.BLOOD_COLOR_COLORED;
            break;
            case GameOptions.ViolenceType.ADULT:
                _color = GameOptions.BLOOD_COLOR_DEFAULT;
            break;
        }

	    _children = new List<Transform>(GetComponentsInChildren<Transform>()).ConvertAll(t => t.gameObject);
	    // GetComponentsInChildren includes this object itself; removing it means Visible toggles
	    // only the children, so this component stays active and keeps running Update.
	    _children.Remove(gameObject);

		// Both _alpha and _color.a start at 1, so this call really applies zero alpha and hides
		// the children.
		SetAlpha(0);
	}
	
    private void Update()
    {
		float hp = Singleton.Player.HPNormalized;
		
		float newAlpha = 0;
		if (hp <= MinHealth)
		{
			newAlpha = 1.0f;
		}else if (hp < MaxHealth)
		{
			// Linear ramp between the two thresholds: with the defaults 0.3 and 0.1, hp 0.2 gives
			// (0.3 - 0.2) / 0.2 = 0.5.
			newAlpha = (MaxHealth - hp) / (MaxHealth - MinHealth);
		}
		
		if (newAlpha != _alpha)
		{
			SetAlpha(newAlpha);
		}
    }

	private void SetAlpha(float alpha)
	{
		_alpha = Mathf.Clamp01(alpha);
        
        if ( _color.a != _alpha )
        {
            _color.a = _alpha;
            _materials.ForEach(m => { m.color = _color; });
			
			// The Visible checks skip looping over the children when they are already in the
			// wanted state.
			if (_alpha == 0)
			{
				if (Visible)
				Visible = false;
			}else
			{
				if (!Visible)
				Visible = true;
			}
        }
	}
	
}
