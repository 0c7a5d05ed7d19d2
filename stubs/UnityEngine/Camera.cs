// Stand-in for the game engine's cameras and physics (UnityEngine); written for this project.
// Nothing is drawn: a camera only maps between the screen, the viewport and the world, and a
// raycast finds the nearest collider that a ray meets.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// Looks along its +z axis over the whole screen, orthographic or perspective.
    /// </summary>
    public class Camera : Behaviour
    {
        private float? fixedAspect;

        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;

        /// <summary>
        /// The first enabled camera tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(x => x.enabled && x.tag == "MainCamera"); }
        }

        /// <summary>
        /// The screen's width over height unless set.
        /// </summary>
        public float aspect
        {
            get { return fixedAspect ?? (float)Screen.width / Screen.height; }
            set { fixedAspect = value; }
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            var local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            return new Vector3(local.x / (2f * halfHeight * aspect) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        /// <summary>
        /// A ray from the near plane through that screen point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            Vector3 origin = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector2 textureCoord;
    }

    /// <summary>
    /// A shape that rays can meet, in its object's own space.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// Where along the ray it meets the shape, and the point met in the object's space.
        /// </summary>
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 point)
        {
            distance = 0f;
            point = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// The unit cube about its object's origin.
    /// </summary>
    public class BoxCollider : Collider
    {
        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 point)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -0.5f || o[i] > 0.5f)
                    {
                        near = float.PositiveInfinity;
                    }
                    continue;
                }

                float t1 = (-0.5f - o[i]) / d[i];
                float t2 = (0.5f - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }

            distance = Mathf.Max(near, 0f);
            point = origin + direction * distance;
            return near <= far && far >= 0f;
        }
    }

    /// <summary>
    /// The unit quad at z = 0 of its object.
    /// </summary>
    public class MeshCollider : Collider
    {
        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 point)
        {
            distance = Mathf.Abs(direction.z) < 1e-9f ? -1f : -origin.z / direction.z;
            point = origin + direction * distance;
            return distance >= 0f && Mathf.Abs(point.x) <= 0.5f && Mathf.Abs(point.y) <= 0.5f;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// The nearest enabled collider on an active object of the mask's layers within the distance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;

            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }

                Transform transform = collider.transform;
                Vector3 scale = transform.lossyScale;
                Vector3 origin = transform.InverseTransformPoint(ray.origin);
                Vector3 direction = Quaternion.Inverse(transform.rotation) * ray.direction;
                direction = new Vector3(direction.x / scale.x, direction.y / scale.y, direction.z / scale.z);

                float distance;
                Vector3 point;
                if (collider.Intersect(origin, direction, out distance, out point) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo.collider = collider;
                    hitInfo.distance = distance;
                    hitInfo.textureCoord = new Vector2(point.x + 0.5f, point.y + 0.5f);
                }
            }

            return found;
        }
    }
}
