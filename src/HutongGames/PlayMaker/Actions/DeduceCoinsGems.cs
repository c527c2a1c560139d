/*
 * Subtracts the requested gems and coins from a user's bank node in a database transaction,
 * refusing if either total would go negative. When the node has no stored totals, the balances
 * cached in GameDataStore are the starting point. On success the FSM success event is raised and
 * DBUserMgr receives the new totals; a fault, cancel or abort raises the failure event.
 */
using UnityEngine;
using Firebase.Database;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class DeduceCoinsGems : FsmStateAction
	{
		// gameDataStore
		GameDataStore gameDataStore;
		
		public FsmString userId;
		public FsmInt gems;
		public FsmInt coins;
		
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
			
			updateCoinsGems();
		}
		
		void updateCoinsGems()
		{
			try
			{
				int newGems = -1;
				int newCoins = -1;
				// The store is read here on the main thread; the transaction runs on a worker thread.
				int storeGems = gameDataStore.gems;
				int storeCoins = gameDataStore.coins;

				DatabaseReference refUserBank = FirebaseDatabase.DefaultInstance.GetReference("bank/" + userId.Value);
				// The handler reads the current totals and returns the mutated data; Firebase may
				// run it more than once if the server value changed, so newGems and newCoins hold
				// the last attempt.
				refUserBank.RunTransaction(mutableData => {
						
						int _gems = storeGems;
						int _coins = storeCoins;

						// If either field is missing, both totals come from the store values, not
						// just the missing one.
						if(mutableData.Child("gems") == null)
						{
							// never minted before
						}
						else if(mutableData.Child("gems").Value == null)
						{
							// never minted before
						}
						else if(mutableData.Child("coins") == null)
						{
							// never minted before
						}
						else if(mutableData.Child("coins").Value == null)
						{
							// never minted before
						}
						else
						{
							_gems = Convert.ToInt32(mutableData.Child("gems").Value.ToString());
							
							_coins = Convert.ToInt32(mutableData.Child("coins").Value.ToString());
						}

						// Example: a bank with gems 10 and coins 50, asked for gems 3 and coins
						// 60, gives 7 and -10, so the transaction aborts.
						newGems = _gems - gems.Value;
						newCoins = _coins - coins.Value;	
						// More than the bank holds: nothing is written and the task fails.
						if (newGems < 0 || newCoins < 0)
						{
							return TransactionResult.Abort();
						}
						
						mutableData.Child("gems").Value = newGems;
						mutableData.Child("coins").Value = newCoins;
						
						return TransactionResult.Success(mutableData);
					})
					.ContinueWith(task => MainThread.Run(() => {
						if (task.IsFaulted) {
							OnFailure(task.Exception.ToString());
						}
						else if (task.IsCanceled) {
							OnFailure("Operation was canceled");
						}
						else if (task.IsCompletedSuccessfully) {
							// The success event is raised before DBUserMgr gets the new totals,
							// the opposite order from ExchangeCoins.
							OnCoinsGemsDeduced();
							DBUserMgr.Instance.UpdateCoinGem(newCoins, newGems);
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
		
		void OnCoinsGemsDeduced()
		{
			Debug.Log("DeduceCoinsGems::OnCoinsGemsDeduced");
			Fsm.Event(succeedEvent);
		}
		
		void OnFailure(string err)
		{
			Debug.Log("DeduceCoinsGems::OnFailure " + err.ToString());
			Fsm.Event(failureEvent);
		}
	}
}
