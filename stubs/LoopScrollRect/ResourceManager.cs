// Stand-in for the LoopScrollRect package's SG.ResourceManager: pools of clones of a prefab that
// Resources.Load finds under its name (the test or the host registers the cell object there).
using System.Collections.Generic;
using UnityEngine;

namespace SG
{
	public enum PoolInflationType { INCREMENT, DOUBLE }

	public class ResourceManager : MonoBehaviour
	{
		static ResourceManager instance;

		sealed class Pool
		{
			public GameObject prefab;
			public PoolInflationType inflation;
			public readonly Stack<GameObject> free = new Stack<GameObject>();
			public int size;
		}

		readonly Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
		readonly Dictionary<GameObject, string> owners = new Dictionary<GameObject, string>();

		public static ResourceManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject holder = new GameObject("ResourceManager");
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<ResourceManager>();
				}
				return instance;
			}
		}

		/// <summary>Makes a pool of size inactive clones of the prefab registered under poolName.</summary>
		public void InitPool(string poolName, int size, PoolInflationType type = PoolInflationType.INCREMENT)
		{
			if (pools.ContainsKey(poolName)) return;
			GameObject prefab = Resources.Load<GameObject>(poolName);
			if (prefab == null)
			{
				Debug.LogError("[ResourceManager] Invalid prefab name for pooling :" + poolName);
				return;
			}
			Pool pool = new Pool { prefab = prefab, inflation = type };
			pools[poolName] = pool;
			Grow(poolName, pool, Mathf.Max(1, size));
		}

		void Grow(string poolName, Pool pool, int count)
		{
			for (int i = 0; i < count; i++)
			{
				GameObject clone = Instantiate(pool.prefab, transform);
				clone.name = pool.prefab.name;
				clone.SetActive(false);
				owners[clone] = poolName;
				pool.free.Push(clone);
			}
			pool.size += count;
		}

		/// <summary>An active clone from the pool, which grows (by one or by doubling) when it is empty.</summary>
		public GameObject GetObjectFromPool(string poolName, bool autoActive = true, int autoCreate = 0)
		{
			if (!pools.TryGetValue(poolName, out Pool pool))
			{
				if (autoCreate <= 0) { Debug.LogError("[ResourceManager] Invalid pool name specified: " + poolName); return null; }
				InitPool(poolName, autoCreate);
				if (!pools.TryGetValue(poolName, out pool)) return null;
			}
			if (pool.free.Count == 0) Grow(poolName, pool, pool.inflation == PoolInflationType.DOUBLE ? pool.size : 1);
			GameObject result = pool.free.Pop();
			if (autoActive) result.SetActive(true);
			return result;
		}

		/// <summary>Puts a clone back, inactive, under the manager.</summary>
		public void ReturnObjectToPool(GameObject go)
		{
			if (go == null || !owners.TryGetValue(go, out string poolName)) { if (go != null) Destroy(go); return; }
			go.SetActive(false);
			go.transform.SetParent(transform, false);
			pools[poolName].free.Push(go);
		}
	}
}
