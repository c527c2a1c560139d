/*
 * Writes three on-disk caches in a fixed order from the live stores: the cell bases held by
 * CellBaseStore, then the user's bases and drafts held by GameDataStore, with the latter two
 * tagged with the userId. OnEnter looks up both stores as components on the scene's
 * FirebaseManager and calls saveGameData straight away, so the whole save runs synchronously
 * inside the state's entry. An exception in any write stops the remaining ones, leaving earlier
 * caches already saved, and is reported through OnFailure; otherwise dataSaveEvent fires.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections.Generic;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveGameBaseUserDraftToCache : FsmStateAction
{

	private CellBaseStore cellBaseStore;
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

		// A FirebaseManager carrying both CellBaseStore and GameDataStore components must be
		// present in the scene before this state is entered.
		FirebaseManager backendManager = FirebaseManager.FindObjectOfType<FirebaseManager>();

		this.cellBaseStore = backendManager.GetComponent<CellBaseStore>();
		this.gameDataStore = backendManager.GetComponent<GameDataStore>();

		this.saveGameData();
	}

	private void saveGameData()
	{
		try
		{

			GameBaseCache gameBaseCache = new GameBaseCache();
			gameBaseCache.bases = new List<CellBaseDict>();
			foreach(CellBaseDict cellBase in this.cellBaseStore.cells)
			{
				gameBaseCache.bases.Add(cellBase);
			}
			gameBaseCache.saveToDisk();

			UserBaseCache userBaseCache = new UserBaseCache();
			userBaseCache.userId = userId.Value;
			foreach(UserBaseDict userBase in gameDataStore.bases)
			{
				userBaseCache.bases.Add(userBase);
			}
			userBaseCache.saveToDisk();

			UserDraftCache userDraftCache = new UserDraftCache();
			userDraftCache.userId = userId.Value;
			userDraftCache.drafts = new List<UserDraftDict>();
			foreach(UserDraftDict userDraft in gameDataStore.drafts)
			{
				userDraftCache.drafts.Add(userDraft);
			}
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
		UnityEngine.Debug.Log("SaveGameBaseUserDraftToCaches::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveGameBaseUserDraftToCaches::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
