/*
 * Restores the edit scene's saved settings by resetting a new EditSceneSettingCache and writing it
 * to disk. It then sends succeedEvent, or failureEvent if either step throws.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;


[ActionCategory("Teltetra Firebase")]
public class ResetEditSceneSetting : FsmStateAction
{
		public FsmEvent succeedEvent;
		public FsmEvent failureEvent;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;

		public override void OnEnter()
		{
				doReset();
		}

		private void doReset() {
				try {
						EditSceneSettingCache setting = new EditSceneSettingCache();
						// reset runs before saveToDisk, so what is written is the reset state.
						setting.reset();
						setting.saveToDisk ();

						OnUpdateSucceed();
				} catch (Exception err) {
						OnFailure(err.ToString ());
				}
		}

		private void OnUpdateSucceed () {
				Debug.Log("ResetEditSceneSetting::OnUpdateSucceed");
				Fsm.Event(succeedEvent);
		}
		
		private void OnFailure (string err) {
				Debug.Log("ResetEditSceneSetting::OnFailure "+ err.ToString());
				Fsm.Event(failureEvent);
		}
}
