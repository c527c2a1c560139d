/*
 * Starts an in-app purchase for the selected shop item by handing its id to the scene's Purchaser.
 * This action sends no FSM event itself.
 */
using UnityEngine;
using HutongGames.PlayMaker;


[ActionCategory("Teltetra Firebase")]
public class PurchaseGems : FsmStateAction
{
		private GameDataStore gameDataStore;
		public FsmString selectedShopItemId;
		public FsmString userId;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;

		public override void OnEnter()
		{
				FirebaseManager firebaseMgr = GameObject.FindObjectOfType<FirebaseManager> ();
				gameDataStore = firebaseMgr.GetComponent<GameDataStore>();
				purchaseIAP();
		}

		private void purchaseIAP () {
				Purchaser myInAppPurchaser = GameObject.FindObjectOfType<Purchaser>();
				// With no Purchaser in the scene, the purchase is skipped silently.
				if( myInAppPurchaser != null) {
						myInAppPurchaser.purchaseProduct(null, selectedShopItemId.Value.ToString());
				}
		}

}
