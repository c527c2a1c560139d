/*
 * Shows the sprite already held as the selected cell in CellBaseStore on the given object's Image
 * and sizes it to twice the selected base's size. Nothing is fetched over the network, and the
 * success event is raised straight away.
 */
using UnityEngine;
using Firebase.Storage;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class DownloadImage : FsmStateAction
	{
		public FsmGameObject gameObjectWithFirebaseImage;
		
		public FsmString url;
		
		public FsmEvent downloadImageSucceedEvent;
		
		public FsmEvent failureEvent;
		
		[UIHint(UIHint.Variable)]
		public FsmString errorMessage;

		[UIHint(UIHint.Variable)]
		public FsmInt errorCode;
		
		public override void OnEnter()
		{
			doDownloadImage();
		}
		
		void doDownloadImage()
		{
			Image image = gameObjectWithFirebaseImage.Value.GetComponent<Image>();
			image.sprite = null;

			FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
			CellBaseStore cellBaseStore = firebaseManager.GetComponent<CellBaseStore>();

			image.sprite = cellBaseStore.selectedCellSprite;

			// set the Image RectTransform size
			RectTransform rt = image.gameObject.GetComponentInParent<RectTransform>();
			// Example: a base of size 32 gives a 64 by 64 rect.
			rt.sizeDelta = new Vector2(cellBaseStore.selectedCellBaseDict.size * 2, cellBaseStore.selectedCellBaseDict.size * 2);

			OnDownloadImageDone();
		}
		
		void OnDownloadImageDone()
		{
			Debug.Log("DownloadImage::OnDownloadImageDone");
			
			Fsm.Event(downloadImageSucceedEvent);
		}
				
		void OnFailure(string err)
		{
			Debug.Log("DownloadImage::OnFailure " + err.ToString());
			
			errorMessage.Value = err.ToString();
			
			Fsm.Event(failureEvent);
		}
	}
}
