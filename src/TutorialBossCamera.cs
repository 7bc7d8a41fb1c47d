/*
 * Points a camera, found by object name, at a target. SetTarget enables the camera only while a
 * target is set and snaps it to look at the target. Update, which the owner must call each frame,
 * then eases the rotation toward the moving target.
 */
using UnityEngine;

public class TutorialBossCamera
{
    private const string CAMERA_OBJECT_NAME = "TutorialBossCamera";
    private const float ROTATION_SPEED = 5.0f;

    private Camera _camera;
    private Transform _target;

    public void SetTarget(Transform target)
    {
        _target = target;

        Camera camera = GetCamera();
        if (camera == null)
        {
            return;
        }

        camera.enabled = target != null;
        if (target != null)
        {
            camera.transform.LookAt(target);
        }
    }

    public void Update()
    {
        if (_target == null)
        {
            return;
        }

        Camera camera = GetCamera();
        if (camera == null)
        {
            return;
        }

        Transform cameraTransform = camera.transform;
        Vector3 direction = _target.position - cameraTransform.position;
        // A near-zero direction has no usable look rotation, so the rotation is left as it is.
        if (direction.sqrMagnitude < 0.0001f)
        {
            return;
        }
        Quaternion targetRotation = Quaternion.LookRotation(direction);
        // At 60 frames per second, t is about 0.083, so each frame closes roughly that share of
        // the remaining angle.
        float t = Mathf.Clamp01(Time.deltaTime * ROTATION_SPEED);
        cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, targetRotation, t);
    }

    private Camera GetCamera()
    {
        // A found camera is cached. The lookup repeats while nothing is found, and after a
        // destroyed camera, which Unity compares equal to null.
        if (_camera == null)
        {
            GameObject cameraObject = GameObject.Find(CAMERA_OBJECT_NAME);
            if (cameraObject != null)
            {
                _camera = cameraObject.GetComponent<Camera>();
                if (_camera == null)
                {
                    _camera = cameraObject.GetComponentInChildren<Camera>();
                }
            }
        }
        return _camera;
    }
}
