// Stand-in for UnityEngine.Camera: camera settings, Camera.main lookup and a simple perspective/orthographic projection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float depth;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        /// <summary>
        /// A plain shared array here, so setting its elements takes effect at once; Unity's
        /// property returns a copy, which must be assigned back.
        /// </summary>
        public float[] layerCullDistances = new float[32];
        public bool layerCullSpherical;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
        public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
        public float far { get { return farClipPlane; } set { farClipPlane = value; } }

        public int pixelWidth
        {
            get { return ReferenceEquals(targetTexture, null) ? (int)(Screen.width * rect.width) : targetTexture.width; }
        }

        public int pixelHeight
        {
            get { return ReferenceEquals(targetTexture, null) ? (int)(Screen.height * rect.height) : targetTexture.height; }
        }

        /// <summary>
        /// Derived only from the pixel size, read-only, and 1 for a zero height; in Unity aspect
        /// can also be set.
        /// </summary>
        public float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.LiveGameObjects)
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        public static Camera mainCamera { get { return main; } }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (GameObject go in EngineLoop.LiveGameObjects)
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Camera camera in go.GetComponents<Camera>())
                    {
                        if (camera.enabled)
                        {
                            cameras.Add(camera);
                        }
                    }
                }
                return cameras.OrderBy(c => c.depth).ToArray();
            }
        }

        private void HalfExtents(float distance, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * distance;
            halfWidth = halfHeight * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfWidth;
            float halfHeight;
            HalfExtents(local.z, out halfWidth, out halfHeight);
            if (Math.Abs(halfWidth) < 1E-12f || Math.Abs(halfHeight) < 1E-12f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return ViewportToScreen(viewport);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfWidth;
            float halfHeight;
            HalfExtents(position.z, out halfWidth, out halfHeight);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            // Ignores the rect's x and y offset and measures from the screen's corner; Unity
            // measures viewport coordinates from the camera's own pixel rectangle.
            float width = Math.Max(1, pixelWidth);
            float height = Math.Max(1, pixelHeight);
            return new Vector3(position.x / width, position.y / height, position.z);
        }

        private Vector3 ViewportToScreen(Vector3 viewport)
        {
            // Likewise adds no rect offset, unlike Unity.
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 further = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(origin, further - origin);
        }
    }
}
