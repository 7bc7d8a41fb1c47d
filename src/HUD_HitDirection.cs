/*
 * Shows an arrow, and a blood sprite depending on the violence option, pointing toward the source
 * of a hit, then fades both out. SetDirection activates the object, restores full colours and
 * turns it toward the direction projected onto the HUD plane. Update lerps alpha to zero over two
 * seconds and deactivates the object once the fade ends.
 */
using UnityEngine;

public class HUD_HitDirection : MonoBehaviour
{
	private float _t = 0f;

	public PackedSprite Blood;
	public PackedSprite Arrow;
	
	private Color _colorBlood01;
	private Color _colorBlood02;
	private Color _colorArrow01;
	private Color _colorArrow02;

	public void Awake()
	{
		_colorArrow01 = _colorArrow02 = Arrow.Color;
		_colorArrow02.a = 0;

		switch (Singleton.GameOptions.Violence.Get())
		{
			case GameOptions.ViolenceType.NONE:
				// Destroys the Blood component, which is why later code checks Blood for null.
				RemoveBlood();
				break;
			case GameOptions.ViolenceType.TEEN:
				_colorBlood01 = GameOptions.BLOOD_COLOR_COLORED;
				break;
			case GameOptions.ViolenceType.ADULT:
				_colorBlood01 = GameOptions.BLOOD_COLOR_DEFAULT;
				break;
		}
		_colorBlood02 = _colorBlood01;
		_colorBlood02.a = 0;
	}
	
	private void RemoveBlood()
	{
		DestroyImmediate(Blood);	
		Blood = null;
	}
	
	public void SetDirection( Vector3 dir )
	{
		gameObject.SetActiveRecursively( true );
		Arrow.Color = _colorArrow01;

        if (null != Blood)
		    Blood.Color = _colorBlood01;
		
		transform.LookAt( dir );
		
		Vector3 pH = Vector3.zero;
		HUD_Utils.WorldToHUD( dir, ref pH );
		// Keeping the object's own z keeps the final LookAt within the HUD plane.
		pH.z = transform.position.z;
		transform.LookAt( pH );
		
		_t = 0;
	}

	public void Update()
	{
		// At 0.5 per second, _t passes 1 after about 2 s, when the object deactivates.
		_t += 0.5f * Time.deltaTime;
		
		Arrow.Color = Color.Lerp(_colorArrow01, _colorArrow02, _t);
		
        if (null != Blood)
		    Blood.Color = Color.Lerp(_colorBlood01, _colorBlood02, _t);

		if (_t > 1f)
			gameObject.SetActiveRecursively(false);
	}
}
