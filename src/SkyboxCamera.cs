/*
 * Keeps a skybox camera turned the same way as the main camera each frame, after other updates. It
 * copies rotation but not position, follows the main camera's render texture, and uses the main
 * camera's field of view unless OwnFOV is set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SkyboxCamera : MonoBehaviour
{
	private Transform _transform;
	private Transform _mainCameraTransform;
	private Camera _camera;
	private Camera _mainCamera;
	public float? OwnFOV {get;set;}

	private void Start()
	{
		_camera = GetComponent<Camera>();
		_mainCamera = Camera.main;
		OwnFOV = null;
		_transform = _camera.transform;
		_mainCameraTransform = _mainCamera.transform;
	}
	
	private void LateUpdate()
	{
		if (_camera.targetTexture != _mainCameraTransform.camera.targetTexture)
		{
			_camera.targetTexture = Camera.main.targetTexture;
		}
		// Setting OwnFOV back to null makes the camera follow the main camera's field of view
		// again.
		if (OwnFOV.HasValue)
		{
			_camera.fov = OwnFOV.Value;
		}
		else
		{
			_camera.fov = _mainCamera.fov;
		}
		_transform.rotation = _mainCameraTransform.rotation;
	}
}
