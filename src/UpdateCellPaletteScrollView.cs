/*
 * Resets a looping vertical scroll list to show exactly the palette cells held in
 * CellPaletteStore, then sends viewUpdatedEvent. OnEnter takes the stores and scroll rect from the
 * configured objects and calls getPalette. getPalette sets the count, marks the layout dirty and
 * refreshes the visible cells.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine.UI;

[ActionCategory("Teltetra Firebase")]
public class UpdateCellPaletteScrollView : FsmStateAction
{
	public FsmGameObject gameObjectWithStore;
	CellPaletteStore cellPaletteStore;
	GameDataStore gameDataStore;
	public FsmGameObject gameObjectScrollView;
	LoopVerticalScrollRect loopVerticalScrollRect;

	public FsmEvent viewUpdatedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdateCellPaletteScrollView()
	{
	}

	public override void OnEnter()
	{
		cellPaletteStore = gameObjectWithStore.Value.GetComponent<CellPaletteStore>();
		gameDataStore = gameObjectWithStore.Value.GetComponent<GameDataStore>();
		loopVerticalScrollRect = gameObjectScrollView.Value.GetComponent<LoopVerticalScrollRect>();
		getPalette();
	}

	void getPalette()
	{
		// The palette has no reserved leading slots, so the end index stays 0 and totalCount
		// equals cells.Count; with 20 cells the list holds 20 items.
		int cellPaletteStartIndex = 0;
		int cellPaletteEndIndex = cellPaletteStartIndex;

		loopVerticalScrollRect.totalCount = cellPaletteEndIndex + cellPaletteStore.cells.Count;
		loopVerticalScrollRect.SetDirtyPublic();
		loopVerticalScrollRect.RefreshCells();
		OnViewUpdated();
	}

	private void OnViewUpdated()
	{
		Debug.Log("UpdateCellPaletteScrollView::OnViewUpdated");
		this.Fsm.Event(viewUpdatedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateCellPaletteScrollView::OnFailure " + err);
		this.Fsm.Event(failureEvent);
	}
}
