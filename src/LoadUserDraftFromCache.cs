/*
 * Restores the user's drafts from UserDraftCache into GameDataStore when the cache's userId
 * matches, rebuilding each draft's sprite before dataLoadEvent. A mismatch or an exception fires
 * failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadUserDraftFromCache : FsmStateAction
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
			UserDraftCache file = new UserDraftCache ();
			file.loadFromDisk();

			// Only a cache saved for this userId is used; on a mismatch the store is left
			// untouched.
			if (file.userId.Equals (userId.Value))
			{
				// Assigned before the sprite loop, so if makeSprite throws, the store already
				// holds the cached drafts even though failureEvent fires.
				gameDataStore.drafts = file.drafts;

				foreach (UserDraftDict draft in gameDataStore.drafts)				
				{
					draft.makeSprite ();
				}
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
		Debug.Log ("LoadUserDraftFromCaches::OnDataLoaded");
		Fsm.Event (dataLoadEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadUserDraftFromCaches::OnFailure " + err);
		Fsm.Event (failureEvent);
	}
}
