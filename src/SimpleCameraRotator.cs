/*
 * Rotates the object by pointer drags reported by SimpleInputController. Drag deltas are
 * accumulated into yaw and pitch angles, and the rotation is rebuilt from the starting rotation
 * every frame. It also caps the frame rate at 60.
 */
using UnityEngine;

[RequireComponent(typeof(SimpleInputController))]
public class SimpleCameraRotator : MonoBehaviour
{
	float ROTATION_SPEED_HORZ = 80.0f;
	float ROTATION_SPEED_VERT = 80.0f;

	float _angleHorz;
	float _angleVert;
    
	Quaternion _inititalRotation;
	SimpleInputController _controller;
	Transform _transform;

	void Awake()
	{
		_controller = GetComponent<SimpleInputController>();
		_transform = transform;
		_angleHorz = _angleVert = 0.0f;
		_inititalRotation = _transform.rotation;
        
		Application.targetFrameRate = 60;
	}

	void Update()
	{
		// Deltas are fractions of the screen size, so dragging across the full width adds 80
		// degrees of yaw. Dragging up lowers the pitch angle.
		_angleHorz += ROTATION_SPEED_HORZ * _controller.PosDeltaX;
		_angleVert += -ROTATION_SPEED_VERT * _controller.PosDeltaY;
        
		// Yaw is applied first, around world up. Pitch is then applied around the object's right
		// axis after yaw, and this RotateAround overload takes radians.
		transform.rotation = _inititalRotation;
		transform.Rotate(Vector3.up, _angleHorz);
		transform.RotateAround(_transform.right, _angleVert * Mathf.Deg2Rad);
	}
}
