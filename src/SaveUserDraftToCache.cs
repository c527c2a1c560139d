/*
 * Replaces the on-disk UserDraftCache with the drafts currently held in GameDataStore, tagged with
 * the given userId. The copy and saveToDisk run synchronously in OnEnter, so dataSaveEvent or
 * failureEvent fires before OnEnter returns.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections.Generic;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveUserDraftToCache : FsmStateAction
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

			UserDraftCache userDraftCache = new UserDraftCache();
			userDraftCache.userId = userId.Value;
			userDraftCache.drafts = new List<UserDraftDict>();
			// Drafts are copied in store order into a new list; an empty store yields a cache with
			// an empty draft list rather than a failure.
			foreach(UserDraftDict userDraft in gameDataStore.drafts)
			{
				userDraftCache.drafts.Add(userDraft);
			}
			// If saveToDisk throws, OnDataSaved is skipped and the catch reports the exception
			// instead.
			userDraftCache.saveToDisk();

			this.OnDataSaved();
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveUserDraftToCaches::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveUserDraftToCaches::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
