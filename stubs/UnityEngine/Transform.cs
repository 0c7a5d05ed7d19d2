// Stand-in for the game engine's transform (UnityEngine); written for this project's scripts.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of an object, relative to its parent.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        private Vector3 ownLocalPosition = Vector3.zero;
        private Quaternion ownLocalRotation = Quaternion.identity;
        private Vector3 ownLocalScale = Vector3.one;

        internal Transform()
        {
        }

        /// <summary>
        /// Setting it keeps the world position, rotation and scale; a transform set as its own
        /// parent stays where it is.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (value == this)
                {
                    return;
                }

                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                Detach();
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }

                position = worldPosition;
                rotation = worldRotation;
                localScale = value == null ? worldScale : Divide(worldScale, value.lossyScale);
            }
        }

        public Vector3 localPosition
        {
            get { return ownLocalPosition; }
            set { ownLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return ownLocalRotation; }
            set { ownLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return ownLocalScale; }
            set { ownLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return ownLocalRotation.eulerAngles; }
            set { ownLocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? ownLocalPosition : parentTransform.TransformPoint(ownLocalPosition); }
            set { ownLocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? ownLocalRotation : parentTransform.rotation * ownLocalRotation; }
            set { ownLocalRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? ownLocalScale : Vector3.Scale(parentTransform.lossyScale, ownLocalScale); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Divide(Quaternion.Inverse(rotation) * (point - position), lossyScale);
        }

        /// <summary>
        /// Moves along the object's own axes.
        /// </summary>
        public void Translate(float x, float y, float z)
        {
            position += rotation * new Vector3(x, y, z);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        /// <summary>
        /// A direct child by name, or null.
        /// </summary>
        public Transform FindChild(string childName)
        {
            // Only a direct child whose name equals the argument exactly is found here, whereas
            // Unity's Transform.Find, which FindChild stands for there, also accepts a
            // slash-separated path and reaches deeper descendants.
            return children.FirstOrDefault(x => x.name == childName);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        internal void Detach()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform = null;
            }
        }

        /// <summary>
        /// Takes another transform's local values under a new parent (for copies).
        /// </summary>
        internal void CopyLocal(Transform source, Transform newParent)
        {
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }

            ownLocalPosition = source.ownLocalPosition;
            ownLocalRotation = source.ownLocalRotation;
            ownLocalScale = source.ownLocalScale;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }
    }
}
