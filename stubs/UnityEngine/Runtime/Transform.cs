// Stand-in for Unity's Transform: the hierarchy and the local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each transform's local position, rotation and scale and its place in its parent's
	/// child list, and works out every world value by walking up the parent chain on each read,
	/// with nothing cached; unlike Unity, root is internal and lossyScale is not public.
	/// </summary>
	public class Transform : Component
	{
		private Transform parentTransform;

		private readonly List<Transform> children = new List<Transform>();

		private Vector3 localPositionValue = Vector3.zero;

		private Quaternion localRotationValue = Quaternion.identity;

		private Vector3 localScaleValue = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return this.localPositionValue; }
			set { this.localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return this.localRotationValue; }
			set { this.localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return this.localScaleValue; }
			set { this.localScaleValue = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return this.localRotationValue.eulerAngles; }
			set { this.localRotationValue = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return this.parentTransform == null ? this.localPositionValue : this.parentTransform.TransformPoint(this.localPositionValue); }
			set { this.localPositionValue = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return this.parentTransform == null ? this.localRotationValue : this.parentTransform.rotation * this.localRotationValue; }
			set { this.localRotationValue = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value; }
		}

		public Vector3 forward
		{
			get { return this.rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return this.rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return this.rotation * Vector3.up; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(this.localPositionValue, this.localRotationValue, this.localScaleValue);
				return this.parentTransform == null ? local : this.parentTransform.localToWorldMatrix * local;
			}
		}

		public Transform parent
		{
			get { return this.parentTransform; }
			set { this.SetParent(value, true); }
		}

		internal Transform root
		{
			get { return this.parentTransform == null ? this : this.parentTransform.root; }
		}

		public int childCount
		{
			get { return this.children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException here, where
			// Unity throws a UnityException for a child out of bounds.
			return this.children[index];
		}

		public void SetParent(Transform parent)
		{
			this.SetParent(parent, true);
		}

		// With worldPositionStays the world position, rotation and scale are kept (the scale approximately,
		// as in Unity, when the parents are rotated).
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			// Unity refuses a parent that lies below this transform itself; this stub makes no
			// such check.
			if (parent == this.parentTransform)
			{
				return;
			}
			Vector3 worldPosition = this.position;
			Quaternion worldRotation = this.rotation;
			Vector3 worldScale = this.LossyScale();
			bool wasActive = this.gameObject.activeInHierarchy;
			if (this.parentTransform != null)
			{
				this.parentTransform.children.Remove(this);
			}
			this.parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			if (worldPositionStays)
			{
				this.position = worldPosition;
				this.rotation = worldRotation;
				Vector3 parentScale = parent == null ? Vector3.one : parent.LossyScale();
				this.localScaleValue = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
			}
			GameObject.ActivityChanged(this.gameObject, wasActive);
		}

		internal void Detach()
		{
			if (this.parentTransform != null)
			{
				this.parentTransform.children.Remove(this);
				this.parentTransform = null;
			}
		}

		// A path of child names separated by '/' (empty parts are skipped); inactive children are found too.
		public Transform Find(string n)
		{
			Transform found = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in found.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				found = next;
			}
			return found;
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 point = this.localRotationValue * Vector3.Scale(this.localScaleValue, position) + this.localPositionValue;
			return this.parentTransform == null ? point : this.parentTransform.TransformPoint(point);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 point = this.parentTransform == null ? position : this.parentTransform.InverseTransformPoint(position);
			return Transform.Unscale(Quaternion.Inverse(this.localRotationValue) * (point - this.localPositionValue), this.localScaleValue);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return this.rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(this.rotation) * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 result = this.localRotationValue * Vector3.Scale(this.localScaleValue, vector);
			return this.parentTransform == null ? result : this.parentTransform.TransformVector(result);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 local = this.parentTransform == null ? vector : this.parentTransform.InverseTransformVector(vector);
			return Transform.Unscale(Quaternion.Inverse(this.localRotationValue) * local, this.localScaleValue);
		}

		private Vector3 LossyScale()
		{
			return this.parentTransform == null ? this.localScaleValue : Vector3.Scale(this.parentTransform.LossyScale(), this.localScaleValue);
		}

		private static Vector3 Unscale(Vector3 vector, Vector3 scale)
		{
			return new Vector3(vector.x / scale.x, vector.y / scale.y, vector.z / scale.z);
		}
	}
}
