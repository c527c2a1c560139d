/*
 * Snapshots the recent-color history from GameDataStore, the same history SaveRecentColors updates
 * and uploads, into a UserColorCache tagged with the userId and writes it to disk. The copy and
 * write run synchronously in OnEnter, and the outcome is signalled through dataSaveEvent or
 * failureEvent.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections.Generic;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveUserColorToCache : FsmStateAction
{

	private GameDataStore gameDataStore;

    public FsmString userId;

    // Save Success - required event
    public FsmEvent dataSaveEvent;

    // Failure event
    public FsmEvent failureEvent;

    // error output
    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

	public override void OnEnter()
	{

		FirebaseManager backendManager = FirebaseManager.FindObjectOfType<FirebaseManager>();

		this.gameDataStore = backendManager.GetComponent<GameDataStore>();

		this.saveGameData();
	}

	private void saveGameData()
	{
		try
		{

			UserColorCache userColorCache = new UserColorCache();
			userColorCache.userId = userId.Value;
			userColorCache.recentColors = new List<RecentColorDict>();
			// The history is copied in its stored order, newest first as SaveRecentColors arranges
			// it, into a new list.
			foreach(RecentColorDict recentColor in gameDataStore.recentColors)
			{
				userColorCache.recentColors.Add(recentColor);
			}
			userColorCache.saveToDisk();

			this.OnDataSaved();
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveUserColorToCaches::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveUserColorToCaches::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
