/*
 * Pushes the editor's selected color onto the front of the recent-color history in GameDataStore,
 * makes it the editor's current color, and uploads the whole history to Firebase as one delimited
 * string under user-colors/{userId}/recent. The history is updated in memory before the network
 * call, so it keeps the new color even if the upload fails. The result arrives asynchronously:
 * OnEnter returns before the continuation fires either dataSaveEvent or failureEvent.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections;
using System.Collections.Generic;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveRecentColors : FsmStateAction
{

	private GameDataStore gameDataStore;
	private EditorContext editorContext;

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
		this.editorContext = backendManager.GetComponent<EditorContext>();

		this.saveGameData();
	}

	private void saveGameData()
	{
		try
		{
			List<string> rcStrs = new List<string>();

			RecentColorDict recentColor = new RecentColorDict();
			recentColor.color = this.editorContext.selectedColor;

			// Trimming before adding holds the history at 13: with 13 stored, the oldest entry at
			// the back is dropped and the new color goes to the front, leaving 13.
			if (this.gameDataStore.recentColors.Count >= 13)
			{
				this.gameDataStore.recentColors.RemoveLast();
			}
			this.gameDataStore.recentColors.AddFirst(recentColor);

			foreach(RecentColorDict rc in this.gameDataStore.recentColors)
			{
				rcStrs.Add(rc.EncodeStr());
			}

			if (this.gameDataStore.recentColors.Count > 0)
			{
				this.editorContext.currentColor = this.gameDataStore.recentColors.First.Value.color;
			}

			// Entries are encoded front to back, newest first, and joined with ';'.
			string recentColorStr = RecentColorDict.StringListToDelimitedString(rcStrs, ';');

			IDictionary<string, System.Object> dataValues = new Dictionary<string, System.Object>();
			dataValues["user-colors/" + this.userId.Value + "/recent"] = recentColorStr;
			FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(dataValues)
				.ContinueWith(task => MainThread.Run(() =>
				{
					// A faulted task carries its error; one that neither faulted nor completed
					// successfully was canceled.
					if (task.IsFaulted)
					{
						this.OnFailure(task.Exception.ToString());
					}
					else if (task.IsCompletedSuccessfully)
					{
						this.OnDataSaved();
					}
					else
					{
						this.OnFailure("Operation was canceled");
					}
				}));
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveRecentColorss::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveRecentColorss::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
