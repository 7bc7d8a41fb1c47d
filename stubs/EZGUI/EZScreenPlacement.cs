// Stand-in for EZGUI's EZScreenPlacement: names the camera whose screen an object is placed on.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
    public Camera renderCamera;

    private void Awake()
    {
        if (renderCamera == null)
        {
            renderCamera = Camera.main;
        }
    }
}
