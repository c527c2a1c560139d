/*
 * Sizes a looping vertical scroll list for a screen with an optional block of drafts followed by a
 * block of cell bases, then redraws it. OnEnter pulls the two stores and the scroll rect from the
 * configured objects. It then hands off to getBase, which derives the item count from the draft
 * and cell counts and sends viewUpdatedEvent once the list is refreshed.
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
public class UpdateCellBaseScrollView : FsmStateAction
{
	/// <summary>
	/// Must carry both a CellBaseStore and a GameDataStore, since OnEnter reads each from this one
	/// object.
	/// </summary>
	public FsmGameObject gameObjectWithStore;
	CellBaseStore cellBaseStore;
	GameDataStore gameDataStore;
	public FsmGameObject gameObjectScrollView;
	LoopVerticalScrollRect loopVerticalScrollRect;

	public FsmEvent viewUpdatedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdateCellBaseScrollView()
	{
	}

	public override void OnEnter()
	{
		cellBaseStore = gameObjectWithStore.Value.GetComponent<CellBaseStore>();
		gameDataStore = gameObjectWithStore.Value.GetComponent<GameDataStore>();
		loopVerticalScrollRect = gameObjectScrollView.Value.GetComponent<LoopVerticalScrollRect>();
		getBase();
	}

	void getBase()
	{
		// A value of -1 marks an index as not set; only cellBaseEndIndex feeds the final count.
		int cellDraftStartIndex = -1;
		int cellDraftEndIndex = -1;
		int cellBaseStartIndex = -1;
		int cellBaseEndIndex = -1;

		if(gameDataStore.drafts.Count > 0)
		{
			// The drafts fill rows of four, rounded up: with 6 drafts, draftRows = 2, so
			// cellBaseStartIndex = 4 + 2 * 4 = 12 and cellBaseEndIndex = 16.
			int draftRows = (gameDataStore.drafts.Count + 3) / 4;

			// Four slots sit ahead of the drafts and four more ahead of the cell bases, so each
			// section starts on a row of its own.
			cellDraftStartIndex = 0;
			cellDraftEndIndex = cellDraftStartIndex + 4;
			cellBaseStartIndex = cellDraftStartIndex + 4 + draftRows * 4; // Cell Base
			cellBaseEndIndex = cellBaseStartIndex + 4;
		}
		else
		{
			cellBaseStartIndex = 0;
			cellBaseEndIndex = cellBaseStartIndex + 4;
		}

		// With no drafts this is 4 + cells.Count. With 6 drafts it is 16 + cells.Count.
		loopVerticalScrollRect.totalCount = cellBaseEndIndex + cellBaseStore.cells.Count;
		// The dirty mark comes first so RefreshCells rebuilds the visible cells against the new
		// totalCount.
		loopVerticalScrollRect.SetDirtyPublic();
		loopVerticalScrollRect.RefreshCells();
		OnViewUpdated();
	}

	private void OnViewUpdated()
	{
		Debug.Log("UpdateCellBaseScrollView::OnViewUpdated");
		this.Fsm.Event(viewUpdatedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateCellBaseScrollView::OnFailure " + err);
		this.Fsm.Event(failureEvent);
	}
}
