/*
 * Restores the edit scene's saved view and tool state from EditSceneSettingCache: camera zoom and
 * pan, the grid and palette toggles, and the selected tool. OnEnter resolves components from the
 * assigned GameObjects. doRead then loads the cache and applies each setting before firing
 * succeedEvent, and any exception in doRead fires failureEvent instead.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadEditSceneSetting : FsmStateAction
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
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public override void OnEnter()
	{		
		// These lookups run outside doRead's try block, so an unassigned GameObject throws from
		// OnEnter rather than firing failureEvent.
		camera = cameraGameObject.Value.GetComponent<Camera>();
		gridTool	= gridToolGameObject.Value.GetComponent<GridTool>();
		paletteTool = paletteToolGameObject.Value.GetComponent<RecentPaletteTool>();
		pencilToolCB = pencilToolCBGameObject.Value.GetComponent<EditToolCB>();
		bucketToolCB = bucketToolCBGameObject.Value.GetComponent<EditToolCB>();
		dropperToolCB = dropperToolCBGameObject.Value.GetComponent<EditToolCB>();
		magicPencilToolCB = magicPencilToolCBGameObject.Value.GetComponent<EditToolCB>();


		doRead ();
	}


	void doRead()
	{
		try
		{
			EditSceneSettingCache file = new EditSceneSettingCache ();
			file.loadFromDisk();

			camera.orthographicSize = file.zoom;
			Transform t = camera.transform;
			// Translate moves relative to the camera's current position in its local space, so the
			// saved pan is added to wherever the camera starts; it does not set an absolute
			// position.
			t.Translate(file.panX, file.panY, 0);

			// Only non-default states are applied: the grid is switched on for "On" and the
			// palette switched off for "Off", and any other value leaves the toggle as the scene
			// set it.
			if (file.grid.Equals("On"))
			{
				UnityEngine.UI.Toggle toggle = gridToolGameObject.Value.GetComponent<UnityEngine.UI.Toggle> ();
				// Setting isOn through the property invokes the toggle's onValueChanged listeners
				// when the value changes, so the tool reacts as if it had been clicked.
				toggle.isOn = true;
			}

			Debug.Log("editscenesettingscache grid is " + file.grid);
			Debug.Log("editscenesettingscache palette is " + file.palette);

			if (file.palette.Equals("Off"))
			{
				UnityEngine.UI.Toggle toggle = paletteToolGameObject.Value.GetComponent<UnityEngine.UI.Toggle> ();
				toggle.isOn = false;
			}

			// "Pencil" needs no change; each of the other three names switches on its own toggle,
			// and an unknown name leaves the selection untouched.
			if (file.toolType.Equals("Pencil"))
			{
			}
			else if (file.toolType.Equals("Bucket"))
			{
				UnityEngine.UI.Toggle toggle = bucketToolCBGameObject.Value.GetComponent<UnityEngine.UI.Toggle> ();
				toggle.isOn = true;
			}
			else if (file.toolType.Equals("Dropper"))
			{
				UnityEngine.UI.Toggle toggle = dropperToolCBGameObject.Value.GetComponent<UnityEngine.UI.Toggle> ();
				toggle.isOn = true;
			}
			else if (file.toolType.Equals("MagicPencil"))
			{
				UnityEngine.UI.Toggle toggle = magicPencilToolCBGameObject.Value.GetComponent<UnityEngine.UI.Toggle> ();
				toggle.isOn = true;
			}

			OnUpdateSucceed();
		}
		catch (Exception e)
		{
			OnFailure (e.ToString());
		}
	}

	void OnUpdateSucceed()
	{
		Debug.Log ("LoadEditSceneSetting::OnUpdateSucceed");

		Fsm.Event (succeedEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadEditSceneSetting::OnFailure " + err);

		Fsm.Event (failureEvent);
	}
}
