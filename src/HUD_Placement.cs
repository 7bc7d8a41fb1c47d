/*
 * Holds a screen anchor choice (one of nine positions: corners, edge centres and the centre) as
 * inspector data for other HUD code to read.
 */
using UnityEngine;

public class HUD_Placement : MonoBehaviour
{
	public enum Anchor
	{
		UPPER_LEFT = 0,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT
	};

	public Anchor anchor;
}
