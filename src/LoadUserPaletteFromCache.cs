/*
 * Restores the user's palettes from UserPaletteCache into GameDataStore when the cache's userId
 * matches, then fires dataLoadEvent. A mismatch or an exception fires failureEvent and leaves the
 * store as it was.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadUserPaletteFromCache : FsmStateAction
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
			UserPaletteCache file = new UserPaletteCache ();
			file.loadFromDisk();

			if (file.userId.Equals (userId.Value))
			{
				// restoreForCache runs on the loaded cache before its palettes list is handed to
				// the store, so the store only receives the list after that step.
				file.restoreForCache ();
				gameDataStore.palettes = file.palettes;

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
		Debug.Log ("LoadUserPaletteFromCaches::OnDataLoaded");
		Fsm.Event (dataLoadEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadUserPaletteFromCaches::OnFailure " + err);
		Fsm.Event (failureEvent);
	}
}
