/*
 * Loads the game's palette cells from GamePaletteCache into CellPaletteStore, builds each cell's
 * sprite and records how many of that palette the user owns, then fires dataLoadEvent. Any
 * exception fires failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadGamePaletteFromCache : FsmStateAction
{
	private CellPaletteStore cellPaletteStore;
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
		cellPaletteStore = fbManager.GetComponent<CellPaletteStore> ();
		gameDataStore = fbManager.GetComponent<GameDataStore> ();
		loadGameData ();
	}


	void loadGameData()
	{
		try
		{
			GamePaletteCache file = new GamePaletteCache ();
			file.loadFromDisk();
			// The store receives the cached list itself before the loop, so a throw inside the
			// loop leaves cells already replaced while failureEvent fires.
			cellPaletteStore.cells = file.palettes;
			foreach (CellPaletteDict paletteDict in cellPaletteStore.cells)
			{
				paletteDict.makeSprite();
				// Reset to 0 first so palettes the user doesn't own end at 0, while an owned entry
				// with count 2 sets 2; counts reflect gameDataStore only as it is when this action
				// enters.
				paletteDict.userPaletteCount = 0;

				UserPaletteDict userPalette = gameDataStore.isPaletteUserOwned(paletteDict.key);
				if(userPalette!=null)
				{
					paletteDict.userPaletteCount = userPalette.count;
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
		Debug.Log ("LoadGamePaletteFromCaches::OnDataLoaded");
		Fsm.Event (dataLoadEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadGamePaletteFromCaches::OnFailure " + err);
		Fsm.Event (failureEvent);
	}
}
