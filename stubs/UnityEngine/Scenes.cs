// Stand-in for UnityEngine.SceneManagement: no scene files exist, so loading a scene records its
// name and makes it the scene that new objects belong to (GameObject.scene); unloading a scene
// destroys the objects that belong to it. DontDestroyOnLoad moves an object out of every scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal Scene(string name) { this.name = name; }

		public string name { get; private set; }
		public string path { get { return "Assets/Scenes/" + name + ".unity"; } }
		public bool IsValid() { return name != null; }

		public static bool operator ==(Scene a, Scene b) { return a.name == b.name; }
		public static bool operator !=(Scene a, Scene b) { return a.name != b.name; }
		public override bool Equals(object o) { return o is Scene s && s.name == name; }
		public override int GetHashCode() { return name == null ? 0 : name.GetHashCode(); }
	}

	public static class SceneManager
	{
		public const string FirstScene = "Main";
		static readonly object gate = new object();
		static readonly List<string> loaded = new List<string> { FirstScene };
		static readonly List<string> requests = new List<string>();
		static string active = FirstScene;
		static string target = FirstScene;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		/// <summary>Every scene asked for, oldest first, as "name" or "name (Additive)".</summary>
		public static List<string> Requests() { lock (gate) return new List<string>(requests); }

		/// <summary>The scene the objects made now belong to: the one loaded last.</summary>
		internal static string Target { get { lock (gate) return target; } }


		internal static void Reset()
		{
			lock (gate)
			{
				loaded.Clear();
				loaded.Add(FirstScene);
				requests.Clear();
				active = target = FirstScene;
			}
		}

		public static Scene GetActiveScene() { lock (gate) return new Scene(active); }
		public static Scene GetSceneByName(string name) { lock (gate) return loaded.Contains(name) ? new Scene(name) : new Scene(); }

		/// <summary>Records the scene; Single makes it the active scene. The objects of other scenes stay
		/// (there is no scene file to replace them with).</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			lock (gate)
			{
				requests.Add(mode == LoadSceneMode.Single ? sceneName : sceneName + " (Additive)");
				if (mode == LoadSceneMode.Single) { loaded.Clear(); active = sceneName; }
				if (!loaded.Contains(sceneName)) loaded.Add(sceneName);
				target = sceneName;
			}
			if (sceneLoaded != null) sceneLoaded(new Scene(sceneName), mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			LoadScene(sceneName, mode);
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		/// <summary>Destroys the objects of that scene; the last loaded scene cannot be unloaded.</summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			lock (gate)
			{
				if (!loaded.Contains(sceneName) || loaded.Count == 1)
				{
					Debug.LogError("Unloading the last loaded scene " + sceneName + " is not supported, or it is not loaded.");
					return null;
				}
				loaded.Remove(sceneName);
				if (active == sceneName) active = loaded[0];
				if (target == sceneName) target = loaded[loaded.Count - 1];
			}
			foreach (GameObject go in Engine.Objects().Where(g => g.transform.parent == null && g.sceneName == sceneName)) Object.Destroy(go);
			if (sceneUnloaded != null) sceneUnloaded(new Scene(sceneName));
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }
	}
}
