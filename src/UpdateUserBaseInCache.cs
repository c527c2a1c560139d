/*
 * Adds quantity to the user's count for baseId and saves the result to the on-disk base cache,
 * creating the entry when baseId is not yet held. The cache is rebuilt from every entry in
 * GameDataStore.bases. A failure anywhere sends failureEvent with a fixed message.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine.UI;

[ActionCategory("Teltetra Firebase")]
public class UpdateUserBaseInCache : FsmStateAction
{
	GameDataStore gameDataStore;
	EditorContext editorContext;
	[HutongGames.PlayMaker.Tooltip ("User Id for the account.")]
	public FsmString userId;
	public FsmString baseId;
	public FsmInt quantity;
	public FsmEvent succeedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdateUserBaseInCache()
	{
	}

	public override void OnEnter()
	{
		FirebaseManager firebaseManager = UnityEngine.Object.FindObjectOfType<FirebaseManager>();
		gameDataStore = firebaseManager.GetComponent<GameDataStore>();
		editorContext = firebaseManager.GetComponent<EditorContext>();
		doUpdateUserBaseInCache();
	}

	void doUpdateUserBaseInCache()
	{
		try {
			UserBaseCache userBaseCache = new UserBaseCache();
			userBaseCache.userId = userId.Value;
			userBaseCache.bases = new List<UserBaseDict>();
			// Set when any entry matches; with duplicate keys, every match is increased and no new
			// entry is made.
			bool foundInCache = false;
			foreach(UserBaseDict basesDict in gameDataStore.bases){
				if(basesDict.key.Equals(baseId.Value)){
					// The entry is the store's own object, so the store sees the new count as well
					// as the cache.
					basesDict.count += quantity.Value;
					foundInCache = true;
				}
				userBaseCache.bases.Add(basesDict);
			}
			if(!foundInCache){
				// The new entry goes only into the cache, not into gameDataStore.bases: with bases
				// A:2, baseId B and quantity 3, the cache holds A:2 and B:3 while the store still
				// holds A:2 alone.
				UserBaseDict basesDict = new UserBaseDict();
				basesDict.key = baseId.Value;
				basesDict.count = quantity.Value;
				userBaseCache.bases.Add(basesDict);
			}
			userBaseCache.saveToDisk();
			OnUpdateUserBaseInCacheSucceed ();
		} catch (System.Exception e) {
			OnFailure (e.ToString ());
		}
	}

	private void OnUpdateUserBaseInCacheSucceed()
	{
		Debug.Log("UpdateUserBaseInCache::OnUpdateUserBaseInCacheSucceed");
		this.Fsm.Event(succeedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateUserBaseInCache::OnFailure: " + err);
		errorMessage.Value = "Base is not available";
		this.Fsm.Event(failureEvent);
	}
}
