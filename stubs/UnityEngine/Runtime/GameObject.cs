// Stand-in for Unity's GameObject: a named, layered, tagged object with its components and active flag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// The Transform comes first.
		internal readonly List<Component> components = new List<Component>();

		// Assets (prefabs loaded from Resources or bundles) are not in the scene: they are never active and get no messages.
		internal readonly bool isAsset;

		// Set by DontDestroyOnLoad on a root: it survives scene loads.
		internal bool persistent;

		private bool activeFlag = true;

		public int layer;

		public string tag = "Untagged";

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			this.isAsset = isAsset;
			Transform transform = new Transform();
			transform.owner = this;
			this.components.Add(transform);
			if (!isAsset)
			{
				FrameLoop.sceneObjects.Add(this);
			}
		}

		public Transform transform
		{
			get { return (Transform)this.components[0]; }
		}

		public bool activeSelf
		{
			get { return this.activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = this.transform.parent;
				return this.activeFlag && !this.isAsset && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (this.activeFlag != value)
			{
				bool wasActive = this.activeInHierarchy;
				this.activeFlag = value;
				GameObject.ActivityChanged(this, wasActive);
			}
		}

		internal void SetActiveFlag(bool value)
		{
			this.activeFlag = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.owner = this;
			this.components.Add(component);
			if (component is MonoBehaviour behaviour && this.activeInHierarchy)
			{
				FrameLoop.Activate(behaviour);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in this.components)
			{
				if (component is T found)
				{
					return found;
				}
			}
			return default(T);
		}

		// The object's own component even while it is inactive, else the first of its active children's.
		public T GetComponentInChildren<T>()
		{
			T own = this.GetComponent<T>();
			if (own != null)
			{
				return own;
			}
			T[] found = this.GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		// Depth first, this object first; inactive objects only when asked.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			if (includeInactive || this.activeInHierarchy)
			{
				this.CollectComponents(found, includeInactive);
			}
			return found.ToArray();
		}

		private void CollectComponents<T>(List<T> found, bool includeInactive)
		{
			foreach (Component component in this.components)
			{
				if (component is T match)
				{
					found.Add(match);
				}
			}
			Transform transform = this.transform;
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;
				if (includeInactive || child.activeFlag)
				{
					child.CollectComponents(found, includeInactive);
				}
			}
		}

		// Sends Awake/OnEnable or OnDisable to the behaviours under root when its activeInHierarchy is no longer wasActive.
		internal static void ActivityChanged(GameObject root, bool wasActive)
		{
			bool active = root.activeInHierarchy;
			if (active != wasActive)
			{
				root.SendActivity(active);
			}
		}

		private void SendActivity(bool active)
		{
			foreach (Component component in this.components.ToArray())
			{
				if (component is MonoBehaviour behaviour)
				{
					if (active)
					{
						FrameLoop.Activate(behaviour);
					}
					else
					{
						FrameLoop.Deactivate(behaviour);
					}
				}
			}
			foreach (GameObject child in this.Children())
			{
				if (child.activeFlag)
				{
					child.SendActivity(active);
				}
			}
		}

		// The children as they are now, for walks whose messages may change the hierarchy.
		internal GameObject[] Children()
		{
			Transform transform = this.transform;
			GameObject[] children = new GameObject[transform.childCount];
			for (int i = 0; i < children.Length; i++)
			{
				children[i] = transform.GetChild(i).gameObject;
			}
			return children;
		}
	}
}
