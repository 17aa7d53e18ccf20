/*
 * Wraps one spawned prefab instance together with its transform and, when requested, a renderer
 * material. Spawn reuses the instance when its name already matches, ignoring case; otherwise it
 * disposes the instance and spawns a new one.
 */
using UnityEngine;

internal class CObject3D
{
	internal enum MaterialMode
	{
		None,
		Shared,
		Instance
	}

	internal GameObject Instance;

	internal Transform Transform;

	internal Material Material;

	public override string ToString()
	{
		if (!(Instance != null))
		{
			return "<none>";
		}
		return Instance.name;
	}

	internal CObject3D(string name, MaterialMode mode = MaterialMode.None, bool inactive = false)
	{
		Spawn(name, mode);
		if (inactive)
		{
			Instance.SetActive(value: false);
		}
	}

	internal virtual void Dispose()
	{
		ConfigStore.dzt(ref Instance);
		Transform = null;
		Material = null;
	}

	internal void Spawn(string name, MaterialMode mode = MaterialMode.None, bool inactive = false)
	{
		// When an instance with the same name already exists, nothing happens, so mode is ignored
		// in that case.
		if (!(Instance != null) || !Instance.name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
		{
			if (Instance != null)
			{
				Dispose();
			}
			Instance = GameSettings.SpawnPrefab(name);
			Instance.name = name;
			Transform = Instance.transform;
			if (mode == MaterialMode.None)
			{
				return;
			}
			Renderer componentInChildren = Instance.GetComponentInChildren<Renderer>();
			if (componentInChildren != null)
			{
				// Instance mode takes the renderer's own material copy, and Shared takes its
				// shared material asset. Only the first renderer found among the children is used.
				Material = ((mode == MaterialMode.Instance) ? componentInChildren.material : componentInChildren.sharedMaterial);
			}
			else
			{
				Debug.LogWarningFormat("Couldn't find a Renderer in {0}", name);
			}
		}
	}

	public CObject3D()
	{
	}

	internal void SetActive(bool active)
	{
		// Instance.SetActive is called only when the state actually changes.
		if (Instance.activeSelf ^ active)
		{
			Instance.SetActive(active);
		}
	}

	internal void PrefixName(int index, string suffix = null)
	{
		// Index 3 and name "Ball" give "3-Ball", followed by any suffix.
		Instance.name = index + "-" + Instance.name;
		if (suffix != null)
		{
			Instance.name += suffix;
		}
	}

	internal static Vector3 ToUnityPosition(Vector3 position)
	{
		// Swaps y and z and scales by 0.01, so (100, 200, 50) becomes (1, 0.5, 2).
		return new Vector3(position.x, position.z, position.y) * 0.01f;
	}

	internal static Vector3 ToUnityVector(FixedVector position)
	{
		return new Vector3(position.x.dde(), position.d.dde(), position.y.dde()) * 0.01f;
	}

	internal void SetPosition(Vector3 position)
	{
		Transform.localPosition = ToUnityPosition(position);
	}

	internal void SetGlPosition(FixedVector position)
	{
		Transform.localPosition = ToUnityVector(position);
	}

	internal void SetUniformScale(float scale)
	{
		Transform.localScale = new Vector3(scale, scale, scale);
	}
}
