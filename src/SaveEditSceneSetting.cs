/*
 * Captures the drawing screen's current view and tool state in an EditSceneSettingCache and writes
 * it to disk. OnEnter first resolves components from the GameObjects assigned in the FSM. doSave
 * then reads the camera's zoom and pan, the grid and palette toggles, and which tool toggle is on.
 * Success sends succeedEvent; any exception inside doSave, such as a missing Toggle, sends
 * failureEvent instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;


[ActionCategory("Teltetra Firebase")]
public class SaveEditSceneSetting : FsmStateAction
{
		public FsmGameObject cameraGameObject;
		private Camera camera;
		public FsmGameObject gridToolGameObject;
		private GridTool gridTool;
		public FsmGameObject paletteToolGameObject;
		private RecentPaletteTool paletteTool;
		public FsmGameObject pencilToolCBGameObject;
		private EditToolCB pencilToolCB;
		public FsmGameObject bucketToolCBGameObject;
		private EditToolCB bucketToolCB;
		public FsmGameObject dropperToolCBGameObject;
		private EditToolCB dropperToolCB;
		public FsmGameObject magicPencilToolCBGameObject;
		private EditToolCB magicPencilToolCB;
		public FsmEvent succeedEvent;
		public FsmEvent failureEvent;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;

		public override void OnEnter()
		{
				camera = cameraGameObject.Value.GetComponent<Camera>();
				gridTool = gridToolGameObject.Value.GetComponent<GridTool> ();
				paletteTool = paletteToolGameObject.Value.GetComponent<RecentPaletteTool> ();
				pencilToolCB = pencilToolCBGameObject.Value.GetComponent<EditToolCB> (); 
				bucketToolCB = bucketToolCBGameObject.Value.GetComponent<EditToolCB> (); 
				dropperToolCB = dropperToolCBGameObject.Value.GetComponent<EditToolCB> (); 
				magicPencilToolCB = magicPencilToolCBGameObject.Value.GetComponent<EditToolCB> (); 

				doSave(); 
		}

		private void doSave() {
				try {
						EditSceneSettingCache setting = new EditSceneSettingCache();
						// Zoom is stored as the orthographic size, and pan as the camera's world x
						// and y.
						setting.zoom = camera.orthographicSize; 
						Transform _transform = camera.transform;
						setting.panX = _transform.position.x;
						setting.panY = _transform.position.y; 
						Toggle gridToggle = gridToolGameObject.Value.GetComponent<Toggle> ();
						Toggle paletteToggle = paletteToolGameObject.Value.GetComponent<Toggle> ();
						// Toggle states are stored as the strings 'On' or 'Off', not as booleans.
						if (gridToggle.isOn) {
								setting.grid = "On"; 
						} else {
								setting.grid = "Off"; 
						}
						if (paletteToggle.isOn) {
								setting.palette = "On"; 
						} else {
								setting.palette = "Off";
						}
						// Pencil is the default when no other tool toggle is on. The checks below
						// overwrite it in order, so if several are on the last one wins; for
						// example, bucket and dropper both on gives 'Dropper'.
						setting.toolType = "Pencil"; 
						Toggle bucketToolCBToggle = bucketToolCBGameObject.Value.GetComponent<Toggle> ();
						if (bucketToolCBToggle.isOn) {
								setting.toolType = "Bucket"; 
						}
						Toggle dropperToolCBToggle = dropperToolCBGameObject.Value.GetComponent<Toggle> ();
						if (dropperToolCBToggle.isOn) {
								setting.toolType = "Dropper"; 
						}
						// Magic pencil is checked last, so it takes priority over every other
						// tool.
						Toggle magicPencilToolCBToggle = magicPencilToolCBGameObject.Value.GetComponent<Toggle> ();
						if (magicPencilToolCBToggle.isOn) {
								setting.toolType = "MagicPencil"; 
						}
						//Save to disk
						setting.saveToDisk ();
						
						OnUpdateSucceed();
				} catch (Exception err) {
						OnFailure(err.ToString ());
				}
		}

		private void OnUpdateSucceed () {
				Debug.Log("SaveEditSceneSetting::OnUpdateSucceed");
				Fsm.Event(succeedEvent);
		}
		
		private void OnFailure (string err) {
				Debug.Log("SaveEditSceneSetting::OnFailure "+ err.ToString());
				// The exception text is only logged, and errorMessage is not set.
				Fsm.Event(failureEvent);
		}
}
