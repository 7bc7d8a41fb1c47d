/*
 * Marks the marker collider and points back to its PlayerPointTag.
 */
using UnityEngine;

public class PlayerPointTagCollider : MonoBehaviour
{
	public PlayerPointTag ColliderParent;
}
