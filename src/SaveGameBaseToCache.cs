/*
 * Copies every cell base from the scene's CellBaseStore into a new GameBaseCache and writes it to
 * disk as a local snapshot. Success sends dataSaveEvent; an exception while copying or saving
 * sends failureEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;


[ActionCategory("Teltetra Firebase")]
public class SaveGameBaseToCache : FsmStateAction
{
		private CellBaseStore cellBaseStore;
		public FsmEvent dataSaveEvent;
		public FsmEvent failureEvent;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;

		public override void OnEnter()
		{
				FirebaseManager firebaseMgr = GameObject.FindObjectOfType<FirebaseManager> ();
				cellBaseStore = firebaseMgr.GetComponent<CellBaseStore>();
				saveGameData();
		}

		private void saveGameData() {
				try {
						//Cache the base data to local for comparison
						GameBaseCache gameBaseCache = new GameBaseCache();
						// The cache gets a list object of its own, and entries are added one by
						// one in the store's order.
						gameBaseCache.bases = new List<CellBaseDict>(); 
						foreach(CellBaseDict b in cellBaseStore.cells) {
								gameBaseCache.bases.Add (b);
						}
						gameBaseCache.saveToDisk (); 

						OnDataSaved();
				} catch (Exception err) {
						OnFailure(err.ToString ());
				}
		}

		private void OnDataSaved () {
				//send event only
				Debug.Log("SaveGameBaseToCaches::OnDataSaved");
				Fsm.Event(dataSaveEvent);
		}
		
		private void OnFailure (string err) {
				Debug.Log("SaveGameBaseToCaches::OnFailure "+ err.ToString());
				// The exception text is only logged, and errorMessage is not set.
				Fsm.Event(failureEvent);
		}
}
