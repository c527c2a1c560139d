using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The base of the screens. Loading a scene hands it objects, and the ViewController that starts in
/// that scene receives them through PassDownObject once it has started (an empty array when none
/// were handed over).
/// </summary>
public class ViewController : MonoBehaviour
{
	// The scene info manager: the objects waiting for the ViewController of each scene
	static readonly Dictionary<string, object[]> sceneObjects = new Dictionary<string, object[]>();

	public virtual void PassDownObject(object[] receiveObjects)
	{
	}

	protected virtual void Awake()
	{
		StartCoroutine(PassDownAfterStart());
	}

	IEnumerator PassDownAfterStart()
	{
		// Start runs at the beginning of the next frame, before this resumes.
		yield return null;
		object[] objects;
		lock (sceneObjects)
		{
			if (!sceneObjects.TryGetValue(gameObject.scene.name, out objects))
			{
				objects = new object[0];
			}
			sceneObjects.Remove(gameObject.scene.name);
		}
		PassDownObject(objects);
	}

	static void HandOver(eScene scene, object[] objects)
	{
		lock (sceneObjects)
		{
			sceneObjects[scene.ToString()] = objects;
		}
	}

	/// <summary>
	/// Replaces the screens with that scene; its ViewController receives the objects.
	/// </summary>
	public void LoadScene(eScene scene, params object[] objects)
	{
		HandOver(scene, objects);
		SceneManager.LoadScene(scene.ToString());
	}

	/// <summary>
	/// Opens that scene over this one; its ViewController receives the objects.
	/// </summary>
	public void LoadPopUpScene(eScene scene, params object[] objects)
	{
		HandOver(scene, objects);
		SceneManager.LoadScene(scene.ToString(), LoadSceneMode.Additive);
	}

	public void UnloadSelfScene()
	{
		SceneManager.UnloadSceneAsync(gameObject.scene);
	}
}
