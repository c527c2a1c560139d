/*
 * Loads the game's base cells from GameBaseCache into CellBaseStore, builds each cell's sprite and
 * records how many of that base the user owns, then fires dataLoadEvent. Any exception fires
 * failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadGameBaseFromCache : FsmStateAction
{
	private CellBaseStore cellBaseStore;
	private GameDataStore gameDataStore;

	public FsmEvent dataLoadEvent;
	public FsmEvent failureEvent;

	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public override void OnEnter()
	{
		FirebaseManager fbManager = UnityEngine.Object.FindObjectOfType (typeof(FirebaseManager)) as FirebaseManager;
		cellBaseStore = fbManager.GetComponent<CellBaseStore> ();
		gameDataStore = fbManager.GetComponent<GameDataStore> ();
		loadGameData ();
	}


	void loadGameData()
	{
		try
		{
			GameBaseCache file = new GameBaseCache ();
			file.loadFromDisk();
			// The store receives the cached list itself before the loop, so a throw inside the
			// loop leaves cells already replaced while failureEvent fires.
			cellBaseStore.cells = file.bases;
			foreach (CellBaseDict baseDict in cellBaseStore.cells)
			{
				baseDict.makeSprite();
				// Reset to 0 first so bases the user doesn't own end at 0, while an owned entry
				// with count 3 sets 3; counts are read from gameDataStore only at this moment.
				baseDict.userBaseCount = 0;

				UserBaseDict userBase = gameDataStore.isBaseUserOwned(baseDict.key);
				if(userBase!=null)
				{
					baseDict.userBaseCount = userBase.count;
				}
			}

			OnDataLoaded();
		}
		catch (Exception e)
		{
			OnFailure (e.ToString());
		}
	}


	void OnDataLoaded()
	{
		Debug.Log ("LoadGameBaseFromCaches::OnDataLoaded");

		Fsm.Event (dataLoadEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadGameBaseFromCaches::OnFailure " + err);

		Fsm.Event (failureEvent);
	}
}
