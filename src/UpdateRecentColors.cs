/*
 * Fills thirteen recent-color buttons from GameDataStore.recentColors in list order, tagging each
 * button with its palette key when the user owns that palette. doUpdateRecentColors first blanks
 * every slot through clearColors and seeds the list with thirteen default colors when it holds one
 * entry or none. It then copies the list to an indexed list and writes one slot per entry, up to
 * the thirteenth. The first slot also sets EditorContext.currentColor when its palette is owned.
 * The stores and context all come from the scene's FirebaseManager, and succeedEvent is sent at
 * the end.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using System;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine.UI;

[ActionCategory("Teltetra Firebase")]
public class UpdateRecentColors : FsmStateAction
{
	GameDataStore gameDataStore;
	EditorContext editorContext;
	CellPaletteStore cellPaletteStore;

	/// <summary>
	/// Slots in display order; each object needs both an Image and a CellPaletteButtonCB, since
	/// both are read from every slot.
	/// </summary>
	public FsmGameObject recent01;
	public FsmGameObject recent02;
	public FsmGameObject recent03;
	public FsmGameObject recent04;
	public FsmGameObject recent05;
	public FsmGameObject recent06;
	public FsmGameObject recent07;
	public FsmGameObject recent08;
	public FsmGameObject recent09;
	public FsmGameObject recent10;
	public FsmGameObject recent11;
	public FsmGameObject recent12;
	public FsmGameObject recent13;

	public FsmEvent succeedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdateRecentColors()
	{
	}

	public override void OnEnter()
	{
		FirebaseManager firebaseManager = UnityEngine.Object.FindObjectOfType<FirebaseManager>();
		gameDataStore = firebaseManager.GetComponent<GameDataStore>();
		editorContext = firebaseManager.GetComponent<EditorContext>();
		cellPaletteStore = firebaseManager.GetComponent<CellPaletteStore>();
		doUpdateRecentColors();
	}

	/// <summary>
	/// Returns all thirteen slots to white with an empty key, so a slot that the current list is
	/// too short to reach shows blank instead of a color left from an earlier run.
	/// </summary>
	void clearColors()
	{
		Image recentImage = recent01.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		CellPaletteButtonCB paletteButton = recent01.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent02.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent02.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent03.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent03.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent04.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent04.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent05.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent05.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent06.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent06.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent07.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent07.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent08.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent08.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent09.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent09.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent10.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent10.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent11.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent11.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent12.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent12.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;

		recentImage = recent13.Value.GetComponent<Image>();
		recentImage.color = Color.white;
		paletteButton = recent13.Value.GetComponent<CellPaletteButtonCB>();
		paletteButton.paletteKey = string.Empty;
	}

	void doUpdateRecentColors()
	{
		clearColors();
		
		// Seeding happens when the list holds at most one entry. With an empty list it ends with
		// the thirteen defaults; with one entry, that entry is pushed behind them to position
		// fourteen and is no longer shown.
		if(gameDataStore.recentColors.Count <= 1)
		{
			Debug.Log("doUpdateRecentColors:: no colorstr found in recentcolors so let's make our own");
			string colorStr = "255,255,255;255,255,255;255,255,255;255,255,255;255,255,255;255,255,255;255,255,255;222,222,222;163,173,171;104,131,126;22,152,134;125,201,185;22,152,134";
			// Entries are separated by semicolons, and each holds three comma-separated channel
			// values from 0 to 255.
			string[] colorSplit = colorStr.Split(';');
			foreach(string color in colorSplit)
			{
				string[] rgb = color.Split(',');
				// Every seeded color is tagged with the free palette key, so whether a seeded slot
				// gets a key depends on what isPaletteUserOwned returns for that key.
				string key = GameConfig.freePaletteKey;
				// The fixed string has three parts in every entry, so rgb[2] always exists here.
				int r = System.Convert.ToInt32(rgb[0]);
				int g = System.Convert.ToInt32(rgb[1]);
				int b = System.Convert.ToInt32(rgb[2]);
				// Channels are scaled to Unity's 0 to 1 range: 22,152,134 becomes about 0.086,
				// 0.596, 0.525 with full alpha.
				Color colorAdd = new Color(r/255.0f, g/255.0f, b/255.0f, 1.0f);
				RecentColorDict dict = new RecentColorDict();
				dict.key = key;
				dict.color = colorAdd;
				// AddFirst puts each parsed color at the front, so the list ends up in the reverse
				// of the string's order: the last entry, 22,152,134, fills slot one and the first
				// 255,255,255 fills slot thirteen.
				gameDataStore.recentColors.AddFirst(dict);
			}
		}

		// An indexed copy in the same order lets each slot below read its entry by position.
		List<RecentColorDict> colors = new List<RecentColorDict>();
		foreach(RecentColorDict recentColorDict in gameDataStore.recentColors){
			colors.Add(recentColorDict);
		}

		// Each block runs only when the list has more entries than its index, so colors[n] is
		// always in range; with 5 entries, slots six to thirteen keep the blank state from
		// clearColors.
		if(gameDataStore.recentColors.Count > 0){
			Image recentImage = recent01.Value.GetComponent<Image>();
			recentImage.color = colors[0].color;
			// A null result means the palette is not owned: the slot still shows the color, but
			// its key stays empty.
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[0].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent01.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
				// Only the first slot updates the editor's current color, and only for an owned
				// palette.
				editorContext.currentColor = recentImage.color;
			}
		}
		if(gameDataStore.recentColors.Count > 1){
			Image recentImage = recent02.Value.GetComponent<Image>();
			recentImage.color = colors[1].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[1].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent02.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 2){
			Image recentImage = recent03.Value.GetComponent<Image>();
			recentImage.color = colors[2].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[2].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent03.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 3){
			Image recentImage = recent04.Value.GetComponent<Image>();
			recentImage.color = colors[3].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[3].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent04.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 4){
			Image recentImage = recent05.Value.GetComponent<Image>();
			recentImage.color = colors[4].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[4].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent05.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 5){
			Image recentImage = recent06.Value.GetComponent<Image>();
			recentImage.color = colors[5].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[5].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent06.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 6){
			Image recentImage = recent07.Value.GetComponent<Image>();
			recentImage.color = colors[6].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[6].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent07.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 7){
			Image recentImage = recent08.Value.GetComponent<Image>();
			recentImage.color = colors[7].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[7].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent08.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 8){
			Image recentImage = recent09.Value.GetComponent<Image>();
			recentImage.color = colors[8].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[8].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent09.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 9){
			Image recentImage = recent10.Value.GetComponent<Image>();
			recentImage.color = colors[9].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[9].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent10.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 10){
			Image recentImage = recent11.Value.GetComponent<Image>();
			recentImage.color = colors[10].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[10].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent11.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		if(gameDataStore.recentColors.Count > 11){
			Image recentImage = recent12.Value.GetComponent<Image>();
			recentImage.color = colors[11].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[11].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent12.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		// Entries beyond the thirteenth, including a single entry pushed back by seeding, are not
		// displayed.
		if(gameDataStore.recentColors.Count > 12){
			Image recentImage = recent13.Value.GetComponent<Image>();
			recentImage.color = colors[12].color;
			UserPaletteDict dict = gameDataStore.isPaletteUserOwned(colors[12].key);
			if(null != dict)
			{
				CellPaletteButtonCB paletteButton = recent13.Value.GetComponent<CellPaletteButtonCB>();
				paletteButton.paletteKey = dict.key;
			}
		}
		// Sent on every path that reaches this point.
		OnUpdateRecentColorsSucceed();
	}

	private void OnUpdateRecentColorsSucceed()
	{
		Debug.Log("UpdateRecentColors::OnUpdateRecentColorsSucceed");
		this.Fsm.Event(succeedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateRecentColors::OnFailure: " + err);
		this.Fsm.Event(failureEvent);
	}
}
