/*
 * Uses up one of a user's owned copies of a base by decrementing its count in a database
 * transaction, refusing to go below zero. When the stored node has no count, the count from
 * GameDataStore's owned entry seeds it, or zero if the base is not owned. The result is reported
 * through the success or failure FSM event.
 */
using UnityEngine;
using Firebase.Database;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class DeduceUserBases : FsmStateAction
	{
		// gameDataStore
		GameDataStore gameDataStore;
		CellBaseStore cellBaseStore;
		
		public FsmString userId;
		public FsmString baseId;
		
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
			
			updateUserBases();
		}
		
		void updateUserBases()
		{
			try
			{
				// The path is user-bases/<userId>/<baseId>, one node per owned base, holding a
				// count child.
				string refUrl = "user-bases/" + userId.Value + "/" + baseId.Value;
				DatabaseReference refUserBase = FirebaseDatabase.DefaultInstance.GetReference(refUrl);
				// The store is read here on the main thread; the transaction runs on a worker thread.
				UserBaseDict ownedBase = gameDataStore.isBaseUserOwned(baseId.Value.ToString());
				
				refUserBase.RunTransaction(mutableData => {
						
						// Starts from the locally known owned count, which is replaced by the
						// stored count whenever the node holds one.
						int count = 0;
						
						if(ownedBase != null)
						{
							count = ownedBase.count;
						}
						
						
						if(mutableData.Child("count") == null)
						{
							// never minted before
						}
						else if(mutableData.Child("count").Value != null)
						{
							count = Convert.ToInt32(mutableData.Child("count").Value.ToString());
						}
						else
						{
							
						}
						
						// Example: a count of 1 writes 0 and succeeds; a count of 0 gives -1 and
						// aborts, as does an unowned base with no stored count.
						int newCount = count - 1;
						
						if(newCount >= 0)
						{
							mutableData.Child("count").Value = newCount;
							return TransactionResult.Success(mutableData);
						}
						else
						{
							return TransactionResult.Abort();
						}
					})
					.ContinueWith(task => MainThread.Run(() =>
					{
						if(task.IsFaulted)
						{
							OnFailure(task.Exception.ToString());
						}
						else if(task.IsCanceled)
						{
							OnFailure("Operation was canceled");
						}
						else if(task.IsCompletedSuccessfully)
						{
							OnUserBasesDeduced();
						}
						else
						{
							OnFailure(task.Exception.ToString());
						}
				}));	
			}
			catch(Exception e)
			{
				OnFailure(e.ToString());
			}
		}
		
		void OnUserBasesDeduced()
		{
			Debug.Log("DeduceUserBases::OnUserBasesDeduced");
			Fsm.Event(succeedEvent);
		}
		
		void OnFailure(string err)
		{
			Debug.Log("DeduceUserBases::OnFailure " + err.ToString());
			Fsm.Event(failureEvent);
		}
	}
}
