/*
 * A MonoBehaviour with an empty Start method and no other behaviour.
 */
using UnityEngine;

public class CameraRoot : MonoBehaviour {

	public void Start () {

	}
}
