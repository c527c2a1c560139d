/*
 * Hands out Firebase Realtime Database references to the app's top-level nodes, all taken from the
 * default FirebaseDatabase instance. Each getter builds a new reference on every access rather
 * than caching one. Callers chain queries, reads or writes onto the returned reference.
 */
using UnityEngine;
using Firebase.Database;

public static class DBRef {

	public static DatabaseReference PetReference
	{
		get {return FirebaseDatabase.DefaultInstance.GetReference("pet");}
	}

	public static DatabaseReference PostReference
	{
		get {return FirebaseDatabase.DefaultInstance.GetReference("post");}
	}

	public static DatabaseReference UserDataReference
	{
		get { return FirebaseDatabase.DefaultInstance.GetReference("user-data"); }
	}

	public static DatabaseReference CommentReference
	{
		get { return FirebaseDatabase.DefaultInstance.GetReference("comment"); }
	}

	public static DatabaseReference ContestReference
	{
		get { return FirebaseDatabase.DefaultInstance.GetReference("contest"); }
	}

	public static DatabaseReference TradeReference
	{
		get { return FirebaseDatabase.DefaultInstance.GetReference("trade"); }
	}

	public static DatabaseReference UserProfileReference
	{
		// Points at "users", a node separate from "user-data". DevEditUserData queries it by the
		// usernameToLower child to turn a username into a uid key.
		get { return FirebaseDatabase.DefaultInstance.GetReference("users"); }
	}

	public static DatabaseReference GameSettingReference
	{
		get { return FirebaseDatabase.DefaultInstance.GetReference("game-setting"); }
	}

	public static DatabaseReference InAppPurchaseReference
	{
		get { return FirebaseDatabase.DefaultInstance.GetReference("iap-record"); }
	}
}
