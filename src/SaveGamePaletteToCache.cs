/*
 * Copies every palette held by the CellPaletteStore on the scene's FirebaseManager into a new
 * GamePaletteCache and writes it to disk, all synchronously within OnEnter. A thrown exception at
 * any point is logged and routed to failureEvent; otherwise dataSaveEvent fires once the write has
 * returned.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections.Generic;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveGamePaletteToCache : FsmStateAction
{

	private CellPaletteStore cellPaletteStore;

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

		this.cellPaletteStore = backendManager.GetComponent<CellPaletteStore>();
		this.saveGameData();
	}

	private void saveGameData()
	{
		try
		{
			GamePaletteCache gamePaletteCache = new GamePaletteCache();
			gamePaletteCache.palettes = new List<CellPaletteDict>();
			// Entries go in store enumeration order into a fresh list, so later additions or
			// removals in the store don't change the cache's list.
			foreach(CellPaletteDict palette in this.cellPaletteStore.cells)
			{
				gamePaletteCache.palettes.Add(palette);
			}

			gamePaletteCache.saveToDisk();

			this.OnDataSaved();
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveGamePaletteToCaches::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveGamePaletteToCaches::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
