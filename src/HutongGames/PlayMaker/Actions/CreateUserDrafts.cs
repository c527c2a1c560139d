/*
 * Creates a new draft record for a user in the realtime database from the layer strings supplied
 * by the state machine. A fresh key is generated under the user's drafts node and returned through
 * draftId. Every field of the draft is then written in one root-level update, and the outcome is
 * reported as the success or failure event once the write completes. The draft's size comes from
 * the cell base currently selected in CellBaseStore, so a base must be selected before this action
 * runs.
 */
using UnityEngine;
using Firebase.Database;
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class CreateUserDrafts : FsmStateAction
	{
		// gameDataStore
		GameDataStore gameDataStore;
		CellBaseStore cellBaseStore;

		[Tooltip("User Id for the account.")]
        public FsmString userId;

		public FsmString baseId;
		public FsmString layer0Base;
		public FsmString layer0Outline;
		public FsmString layer0Preview;
		public FsmString layer1Eyes;
		public FsmString layer1Main;
		public FsmString layer1Shadow;
		public FsmString layer2Pattern1;
		public FsmString layer2Pattern2;
		public FsmString layerPalette;
		
		public FsmString draftId;
		
		public FsmEvent succeedEvent;
		public FsmEvent failureEvent;
		
		[UIHint(UIHint.Variable)]
		public FsmString errorMessage;

		[UIHint(UIHint.Variable)]
		public FsmInt errorCode;

		// OnEnter
		public override void OnEnter()
		{
			FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
			gameDataStore = firebaseManager.GetComponent<GameDataStore>();
			cellBaseStore = firebaseManager.GetComponent<CellBaseStore>();
			
			doCreateUserDrafts();
		}
		
		void doCreateUserDrafts()
		{
			// Get a key for a new Draft.
			string key = FirebaseDatabase.DefaultInstance.GetReference("/user-drafts/" + userId.Value + "/").Push().Key;
			
			// return the draft Id.
			draftId.Value = key;
			
			string userDraftPath = "user-drafts/" + userId.Value + "/" + draftId.Value;
			
			// Keys are full paths from the root, so one UpdateChildrenAsync writes all fields of
			// the draft together; name starts as Unnamed.
			Dictionary<string, object> childUpdates = new Dictionary<string, object>();
			childUpdates[userDraftPath + "/base"] = baseId.Value;
			childUpdates[userDraftPath + "/name"] = "Unnamed";
			// This is null when no cell base is selected, as after ClearCellBaseToggle, and then
			// this line throws before anything is written.
			childUpdates[userDraftPath + "/size"] = cellBaseStore.selectedCellBaseDict.size;
			childUpdates[userDraftPath + "/layer0-base"] = layer0Base.Value.ToString();
			childUpdates[userDraftPath + "/layer0-outline"] = layer0Outline.Value.ToString();
			childUpdates[userDraftPath + "/layer1-eyes"] = layer1Eyes.Value.ToString();
			childUpdates[userDraftPath + "/layer1-main"] = layer1Main.Value.ToString();
			childUpdates[userDraftPath + "/layer1-shadow"] = layer1Shadow.Value.ToString();
			childUpdates[userDraftPath + "/layer2-pattern1"] = layer2Pattern1.Value.ToString();
			childUpdates[userDraftPath + "/layer2-pattern2"] = layer2Pattern2.Value.ToString();
			childUpdates[userDraftPath + "/layer-palette"] = layerPalette.Value.ToString();
			
			FirebaseDatabase.DefaultInstance
				.RootReference
				.UpdateChildrenAsync(childUpdates)
				.ContinueWith(task => MainThread.Run(() =>
				{
					if (task.IsFaulted)
					{
						OnFailure(task.Exception.ToString());
					}
					else if (task.IsCompletedSuccessfully)
					{
						OnCreateUserDraftsSucceed();
					}
					else
					{
						OnFailure("Operation was canceled");
					}
				}));
		}
		
		void OnCreateUserDraftsSucceed()
		{
			Debug.Log("CreateUserDrafts::OnCreateUserDraftsSucceed");
			
			Fsm.Event(succeedEvent);
		}
		
		void OnFailure(string err)
		{
			Debug.Log("CreateUserDrafts::OnFailure: " + err.ToString());
			
			errorMessage.Value = "Username is not available";
			
			Fsm.Event(failureEvent);
		}
	}
}
