/*
 * Resets the cell-base selection held in the CellBaseStore beside the scene's FirebaseManager. It
 * switches off the selected toggle, clears every selection field, and then broadcasts that both
 * the cell base and the user draft are unselected.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class ClearCellBaseToggle : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmString errorMessage;

		[UIHint(UIHint.Variable)]
		public FsmInt errorCode;
		
		public override void OnEnter()
		{
			doClearCellBaseToggle();
		}

		void doClearCellBaseToggle()
		{
			FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
			CellBaseStore cellBaseStore = firebaseManager.GetComponent<CellBaseStore>();

			// Unity's object truth test is false for both null and destroyed toggles, so only a
			// live toggle is switched off.
			if(cellBaseStore.selectedCellToggle)
			{
				cellBaseStore.selectedCellToggle.isOn = false;
			}
			cellBaseStore.selectedCellToggle = null;

			cellBaseStore.selectedCellIdx = -1;
			cellBaseStore.selectedCellSprite = null;
			cellBaseStore.selectedType = string.Empty;
			cellBaseStore.selectedCellBaseDict = null;
			cellBaseStore.selectedUserDraftDict = null;

			Fsm.BroadcastEvent("CELL_BASE_UNSELECTED");
			Fsm.BroadcastEvent("USER_DRAFT_UNSELECTED");
		}
	}
}
