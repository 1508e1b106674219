using System;
using System.Collections.Generic;
using UnityEngine;

namespace SollaVik
{
	/// <summary>
	/// Keeps made objects for reuse. Spawn hands out a free one (making a new one while the pool
	/// is below its size, or at any time when it may grow) and tells whether it got one. Pooled
	/// GameObjects are copies of the prefab under the parent, shown while spawned unless
	/// SetAutoShowHideGameObjects(false).
	/// </summary>
	public class ObjectPool<T> where T : class
	{
		private List<T> free = new List<T>();
		private List<T> actives = new List<T>();
		private int size;
		private bool grow;
		private Transform parent;
		private GameObject prefab;
		private bool autoShowHide = true;

		public Action<T> OnDespawned;

		public ObjectPool(int size, bool grow = true)
		{
			this.size = size;
			this.grow = grow;
		}

		public ObjectPool(Transform parent, GameObject prefab = null, int size = 0, bool grow = true)
		{
			this.parent = parent;
			this.prefab = prefab;
			this.size = size;
			this.grow = grow;
		}

		public List<T> Actives
		{
			get { return actives; }
		}

		public GameObject Prefab
		{
			get { return prefab; }
		}

		public void SetPrefab(GameObject prefab)
		{
			this.prefab = prefab;
		}

		public void SetParent(Transform parent)
		{
			this.parent = parent;
		}

		public void SetAutoShowHideGameObjects(bool auto)
		{
			autoShowHide = auto;
		}

		/// <summary>
		/// Makes objects until the pool holds its size.
		/// </summary>
		public void Fill()
		{
			while (free.Count + actives.Count < size)
			{
				free.Add(Create());
			}
		}

		public bool Spawn(ref T obj)
		{
			if (free.Count == 0)
			{
				if (!grow && actives.Count >= size) return false;
				free.Add(Create());
			}

			obj = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			actives.Add(obj);
			Show(obj, true);
			return true;
		}

		public void Despawn(T obj)
		{
			if (!actives.Remove(obj)) return;

			free.Add(obj);
			Show(obj, false);

			if (OnDespawned != null) OnDespawned(obj);
		}

		/// <summary>
		/// Takes every spawned object back as it is.
		/// </summary>
		public void Reset()
		{
			for (int i = actives.Count - 1; i >= 0; i--)
			{
				free.Add(actives[i]);
				Show(actives[i], false);
			}
			actives.Clear();
		}

		private T Create()
		{
			if (typeof(T) != typeof(GameObject))
			{
				return (T)Activator.CreateInstance(typeof(T));
			}

			GameObject go = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject();
			if (parent != null) go.transform.SetParent(parent);
			if (autoShowHide) go.SetActive(false);
			return go as T;
		}

		private void Show(T obj, bool show)
		{
			GameObject go = obj as GameObject;
			if (autoShowHide && go != null) go.SetActive(show);
		}
	}
}
