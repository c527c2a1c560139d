/*
 * Builds a notification record carrying the current user's id, a type, optional content and a pet
 * id, then pushes it as JSON into a receiver's notification list in Firebase.
 */
using Firebase.Database;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class DBNotification {

	public int target;
	public string content;
	public eUserNotificationMessageType type;
	public string userId;
	public string key;
    public int seenTime = -1;

	public DBNotification (PetInfo petInfo, eUserNotificationMessageType notificationType, string _content = "") {
		userId = DBUserMgr.Instance.SelfUserId;
		type = notificationType;
		target = petInfo.PetId;
		content = _content;
	}

	public DBNotification (eUserNotificationMessageType notificationType, string _content = "") {
		userId = DBUserMgr.Instance.SelfUserId;
		type = notificationType;
		// Uses -1 as the target when no pet is given.
		target = -1;
		content = _content;
	}

	public void Upload2User (string notificationReceiverUserId) {
		DatabaseReference route = DBRef.UserDataReference.Child("notification/" + notificationReceiverUserId).Push();
		// The key is stored before serializing, so the pushed child's own key is written inside
		// its JSON.
		key = route.Key;
		string json = JsonConvert.SerializeObject (this);
		json = Utility.JsonInsertFirebaseTimestamp ("recordTime", json);
		// The write is not awaited, so failures go unnoticed here.
		route.SetRawJsonValueAsync (json);
	}
}
