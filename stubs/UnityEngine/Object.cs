// Stand-in for Unity's object model: Object (names, clones, destruction, Unity's null checks), Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string objectName;

		// Set when the object is destroyed: from then on it compares equal to null, as in Unity.
		internal bool destroyed;

		public virtual string name
		{
			get { return this.objectName; }
			set { this.objectName = value; }
		}

		public static implicit operator bool(Object exists)
		{
			return !object.ReferenceEquals(exists, null) && !exists.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			if (!x && !y)
			{
				return true;
			}
			return object.ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && !this;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return this.name + " (" + this.GetType().FullName + ")";
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Object.Clone(original, null, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Object.Clone(original, parent, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Object.Clone(original, null, position, rotation);
		}

		// Destruction takes effect at the end of the frame's update, as in Unity.
		public static void Destroy(Object obj)
		{
			FrameLoop.DestroyLater(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			FrameLoop.DestroyNow(obj);
		}

		// Marks the root of the object's hierarchy to outlive scene loads.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go)
			{
				// Unity logs a warning and does nothing when the target is not a root GameObject
				// or a component on one; this stub marks the root of the hierarchy instead.
				go.transform.root.gameObject.persistent = true;
			}
		}

		// A GameObject is copied with its hierarchy and components (references inside the copied hierarchy
		// point to the copies); a component brings its GameObject along; any other object is copied field by field.
		private static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = Object.CopyHierarchy(source, map);
			root.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Value is Component component && !(component is Transform))
				{
					Object.Remap(component, map);
				}
			}
			if (parent != null)
			{
				root.transform.SetParent(parent, false);
			}
			if (position.HasValue)
			{
				root.transform.position = position.Value;
				root.transform.rotation = rotation.Value;
			}
			GameObject.ActivityChanged(root, false);
			return map[original];
		}

		private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.SetActiveFlag(source.activeSelf);
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			Transform from = source.transform;
			Transform to = copy.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			map[from] = to;
			foreach (Component component in source.components)
			{
				if (!(component is Transform))
				{
					// Every field is copied here, including private and non-serialized ones;
					// Unity's Instantiate copies only serialized fields, so the others start from
					// their initial values.
					Component clone = (Component)component.MemberwiseClone();
					clone.owner = copy;
					if (clone is MonoBehaviour behaviour)
					{
						behaviour.awoken = false;
						behaviour.started = false;
					}
					copy.components.Add(clone);
					map[component] = clone;
				}
			}
			for (int i = 0; i < from.childCount; i++)
			{
				Object.CopyHierarchy(from.GetChild(i).gameObject, map).transform.SetParent(to, false);
			}
			return copy;
		}

		// Fields that point into the copied hierarchy are pointed at the copies; arrays are copied.
		private static void Remap(Component component, Dictionary<Object, Object> map)
		{
			for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = field.GetValue(component);
					if (value is Object reference && map.TryGetValue(reference, out Object copy))
					{
						field.SetValue(component, copy);
					}
					else if (value is Array array)
					{
						// Only arrays get their own copy with remapped references; a List field
						// stays shared with the original, whereas Unity also copies and remaps
						// serialized lists.
						Array copies = (Array)array.Clone();
						if (copies is Object[] items)
						{
							for (int i = 0; i < items.Length; i++)
							{
								if (items[i] is Object item && map.TryGetValue(item, out Object itemCopy))
								{
									items[i] = itemCopy;
								}
							}
						}
						field.SetValue(component, copies);
					}
				}
			}
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return this.owner; }
		}

		public Transform transform
		{
			get { return this.owner.transform; }
		}

		public override string name
		{
			get { return this.owner?.name; }
			set { this.owner.name = value; }
		}

		public string tag
		{
			get { return this.owner.tag; }
			set { this.owner.tag = value; }
		}

		public T GetComponent<T>()
		{
			return this.owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return this.owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return this.owner.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return this.isEnabled; }
			set
			{
				if (this.isEnabled != value)
				{
					this.isEnabled = value;
					if (this is MonoBehaviour behaviour && behaviour.awoken && this.owner.activeInHierarchy)
					{
						FrameLoop.Send(behaviour, value ? "OnEnable" : "OnDisable");
					}
				}
			}
		}
	}

	// The messages (Awake, Start, Update, ...) are found on the game's classes by reflection and sent by FrameLoop.
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;

		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return FrameLoop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.done = true;
			}
		}
	}
}
