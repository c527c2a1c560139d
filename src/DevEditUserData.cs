/*
 * Developer tool that looks up a user's uid from a typed username and shows it in a text field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DevEditUserData : MonoBehaviour {
	public Text Username;
	public Button ButtGetUID;
	public Text UserUID;

	void Start () {
		ButtGetUID.onClick.AddListener(getUserUID);
	}

	void getUserUID() {
		Debug.Log("Username.text is " + Username.text);
		// The lookup lowercases the input to match the stored usernameToLower child. The callback
		// goes through MainThread.Run before it touches UI Text.
		DBRef.UserProfileReference.OrderByChild("usernameToLower").EqualTo(Username.text.ToLower()).GetValueAsync().ContinueWith(task => MainThread.Run(() => {
			Debug.Log("task is " + task);
			if (task.IsCompletedSuccessfully && task.Result.Value != null)
			{
				Debug.Log("task completed, result.value " + task.Result.Value);
				// If several users match, each overwrites the field, so the last child shown wins.
				foreach (var child in task.Result.Children)
				{
					UserUID.text = child.Key;
				}
			}
			else
			{
				Debug.Log("failed to get uid");
			}
		}));
	}

	void Update () {

	}
}
