/*
 * Sets the default Firebase app's editor database URL on start; the actions reach their stores
 * through this object.
 */
using UnityEngine;

using Firebase;
using Firebase.Unity.Editor;

using Newtonsoft.Json;

public class FirebaseManager : MonoBehaviour
{
	void Start()
	{
		FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://your-project.firebaseio.example/");
	}
}
