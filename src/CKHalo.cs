/*
 * Halo billboard: each LateUpdate turns it to face directly away from the main camera and shows
 * its renderer only within FadeDistance.
 */
using UnityEngine;

public class CKHalo : MonoBehaviour
{
    public float FadeDistance = 50.0f;

    private Renderer _renderer;

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    void LateUpdate()
    {
        Camera camera = Camera.main;
        if (camera == null)
            return;

        Vector3 toCamera = camera.transform.position - transform.position;
        // Skips rotating when the camera sits on the halo, since no direction exists then.
        if (toCamera.sqrMagnitude > 1e-6f)
        {
            transform.rotation = Quaternion.LookRotation(-toCamera);
        }

        if (_renderer != null)
        {
            // Compares squared distances: with FadeDistance 50, the halo hides beyond 50 units
            // (2500 squared).
            _renderer.enabled = toCamera.sqrMagnitude <= FadeDistance * FadeDistance;
        }
    }
}
