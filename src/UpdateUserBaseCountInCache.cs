/*
 * Adds quantity to every entry of GameDataStore.bases whose key equals baseId, then writes the
 * user's base counts to the on-disk cache. A UserBaseCache is built from scratch with all current
 * entries, matching or not, and saved. Any exception, such as a null key, sends failureEvent with
 * a fixed message.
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
public class UpdateUserBaseCountInCache : FsmStateAction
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

	public UpdateUserBaseCountInCache()
	{
	}

	public override void OnEnter()
	{
		FirebaseManager firebaseManager = UnityEngine.Object.FindObjectOfType<FirebaseManager>();
		gameDataStore = firebaseManager.GetComponent<GameDataStore>();
		editorContext = firebaseManager.GetComponent<EditorContext>();
		doUpdateUserBaseCountInCache();
	}

	void doUpdateUserBaseCountInCache()
	{
		try {
			UserBaseCache userBaseCache = new UserBaseCache();
			userBaseCache.userId = userId.Value;
			userBaseCache.bases = new List<UserBaseDict>();
			// UserBaseDict must be a class, since a struct member could not be assigned through a
			// foreach variable, so the increment also changes the entry held in
			// gameDataStore.bases. With count 2 and quantity 3, both the store and the cache show
			// 5. When no key matches, the cache is saved unchanged and success is still reported.
			foreach(UserBaseDict basesDict in gameDataStore.bases){
				if(basesDict.key.Equals(baseId.Value)){
					basesDict.count += quantity.Value;
				}
				userBaseCache.bases.Add(basesDict);
			}

			userBaseCache.saveToDisk();
			OnUpdateUserBaseCountInCacheSucceed ();
		} catch (System.Exception e) {
			OnFailure (e.ToString ());
		}
	}

	private void OnUpdateUserBaseCountInCacheSucceed()
	{
		Debug.Log("UpdateUserBaseCountInCache::OnUpdateUserBaseCountInCacheSucceed");
		this.Fsm.Event(succeedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateUserBaseCountInCache::OnFailure: " + err);
		errorMessage.Value = "Base is not available";
		this.Fsm.Event(failureEvent);
	}
}
