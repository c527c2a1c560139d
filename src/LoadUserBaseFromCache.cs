/*
 * Restores the user's bases from UserBaseCache into GameDataStore, but only when the cache was
 * written for the current userId. Otherwise, or on any exception, it fires failureEvent and leaves
 * the store unchanged.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadUserBaseFromCache : FsmStateAction
{
	private GameDataStore gameDataStore;

	public FsmString userId;

	public FsmEvent dataLoadEvent;
	public FsmEvent failureEvent;

	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public override void OnEnter()
	{
		FirebaseManager fbManager = UnityEngine.Object.FindObjectOfType (typeof(FirebaseManager)) as FirebaseManager;
		gameDataStore = fbManager.GetComponent<GameDataStore> ();
		loadGameData ();
	}


	void loadGameData()
	{
		try
		{
			UserBaseCache file = new UserBaseCache ();
			file.loadFromDisk();

			// A cache saved for user "a" is rejected when userId is "b"; a null cached userId
			// throws here and is also reported as a failure.
			if (file.userId.Equals (userId.Value))
			{
				gameDataStore.bases = file.bases;

				OnDataLoaded();
			}
			else
			{
				OnFailure(string.Empty);
			}
		}
		catch (Exception e)
		{
			OnFailure (e.ToString());
		}
	}


	void OnDataLoaded()
	{
		Debug.Log ("LoadUserBaseFromCaches::OnDataLoaded");
		Fsm.Event (dataLoadEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadUserBaseFromCaches::OnFailure " + err);
		Fsm.Event (failureEvent);
	}
}
