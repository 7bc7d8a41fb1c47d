/*
 * At start, shows only the icon of the HUD_ThrowingAttackButton on this object whose name matches
 * the current grenade's HUD icon name, and hides every other icon.
 */
using UnityEngine;

public class HUD_GrenadeButton : MonoBehaviour
{
	private HUD_ThrowingAttackButton _throwingAttackButton;
	
	private void Awake()
	{
		_throwingAttackButton = GetComponent<HUD_ThrowingAttackButton>();
	}

	private void Start()
	{
		foreach (PackedSprite icon in _throwingAttackButton.Icons)
		{
			if (icon.name.Equals(Singleton.Player.CurrentGrenade.HUDIconName))
			{
				GUIUtils.MakeVisible(icon.gameObject);
			}
			else
			{
				GUIUtils.MakeInvisible(icon.gameObject);
			}
		}
	}
}
