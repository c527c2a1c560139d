/*
 * Creates the pool for prefabName on the first GetObject call, with poolSize objects and DOUBLE
 * inflation, then takes objects from it.
 */
using UnityEngine;
using SG;

namespace UnityEngine.UI
{
	[System.Serializable]
	public class LoopScrollPrefabSource
	{
		public string prefabName;
		public int poolSize = 5;
		private bool inited;

		public virtual GameObject GetObject()
		{
			if (!inited)
			{
				ResourceManager.Instance.InitPool (prefabName, poolSize, PoolInflationType.DOUBLE);
				inited = true;
			}
			return ResourceManager.Instance.GetObjectFromPool (prefabName);
		}
	}
}
