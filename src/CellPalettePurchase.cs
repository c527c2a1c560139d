/*
 * A PlayMaker action that, on entering its state, colours up to six UI graphics from a
 * semicolon-separated list of 0-255 "r,g,b" triples and finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;

[ActionCategory("Teltetra Firebase")]
public class CellPalettePurchase : FsmStateAction
{
	public FsmString colorStr;
	public FsmOwnerDefault gameObject0;
	public FsmOwnerDefault gameObject1;
	public FsmOwnerDefault gameObject2;
	public FsmOwnerDefault gameObject3;
	public FsmOwnerDefault gameObject4;
	public FsmOwnerDefault gameObject5;

	// Code that runs on entering the state.
	public override void OnEnter()
	{
		DoSetColorValue();
		Finish();
	}

	void DoSetColorValue()
	{
		Color color;
		int i = 0;
		
		GameObject go = Fsm.GetOwnerDefaultTarget(gameObject0);

		string s = Convert.ToString(colorStr);
		string[] items = s.Split(';');
		// The n-th triple goes to the target of gameObjectN, e.g. "255,0,0;0,0,255" makes the
		// first red and the second blue; from the seventh triple on go stays on the sixth target,
		// so the last triple wins there.
		foreach(string item in items){
			string[] rgb = item.Split(',');
			int r = System.Convert.ToInt32(rgb[0]);
			int g = System.Convert.ToInt32(rgb[1]);
			int b = System.Convert.ToInt32(rgb[2]);

			color = new Color(r / 255f, g / 255f, b / 255f);

			if (i == 1){
				go = Fsm.GetOwnerDefaultTarget(gameObject1);
			}
			if (i == 2){
				go = Fsm.GetOwnerDefaultTarget(gameObject2);
			}
			if (i == 3){
				go = Fsm.GetOwnerDefaultTarget(gameObject3);
			}
			if (i == 4){
				go = Fsm.GetOwnerDefaultTarget(gameObject4);
			}
			if (i == 5){
				go = Fsm.GetOwnerDefaultTarget(gameObject5);
			}

			if (go != null){
				var renderer = go.GetComponent<UnityEngine.UI.Graphic>();
				renderer.color = new Color(color.r, color.g, color.b);
			}

			i++;
		}

	}
}
