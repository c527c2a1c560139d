/*
 * Lazily loads and caches one asset per T from Resources/SingletonScriptableObject/<type name>.
 */
using UnityEngine;

public class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
	static T _instance;
	
	public static T Instance
	{
		get
		{
			// If nothing loads, this stays null and the load is retried on the next access.
			if(_instance == null)
			{
				_instance = Resources.Load<T>(string.Format("SingletonScriptableObject/{0}", typeof(T).Name));
			}
			return _instance;
		}
	}
}
