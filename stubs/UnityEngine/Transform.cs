// Stand-in for the Unity engine, which can't be had here: Transform, the hierarchy with local and
// world pose. Setting parent keeps the world pose, as in Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position, worldScale = lossyScale;
                Quaternion worldRotation = rotation;
                if (parentTransform != null)
                    parentTransform.children.Remove(this);
                else
                    Player.RemoveRoot(gameObject);
                parentTransform = value;
                if (value != null)
                    value.children.Add(this);
                else
                    Player.AddRoot(gameObject);
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = value != null ? value.lossyScale : Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
                Player.Refresh(gameObject);
            }
        }

        public Vector3 lossyScale => parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;

        public Vector3 position
        {
            get => parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform != null ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where setting eulerAngles sets the world rotation.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Both up and right are read-only here, while Unity also lets them be set to turn the
        /// transform.
        /// </summary>
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
                localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity
        /// throws its own out-of-bounds exception.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>A child by name, or by a path such as "a/b"; null when there is none.</summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var part in path.Split('/'))
            {
                found = found?.children.FirstOrDefault(c => c.name == part);
            }
            return found;
        }
    }
}
