/*
 * Removes its own GameObject as soon as it starts.
 */
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;

public class FirebaseUnityEditorHelper : MonoBehaviour {
	void Start() {
		GameObject.Destroy(gameObject);
	}
}
